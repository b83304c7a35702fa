/*
 * Pairs a batch of item DTOs with the Guid of the request they answer; the constructor stores the
 * collection reference it receives, together with that Guid.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class LoadMoreResponse
    {
        public LoadMoreResponse(Guid requestId, IReadOnlyCollection<ItemDTO> data)
        {
            RequestId = requestId;
            Data = data;
        }

        public Guid RequestId { get; set; }

        public IReadOnlyCollection<ItemDTO> Data { get; set; }
    }
}

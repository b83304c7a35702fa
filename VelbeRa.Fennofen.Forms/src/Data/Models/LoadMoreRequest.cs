/*
 * Holds the parameters of one paged fetch of list items, with a Guid like the one a
 * LoadMoreResponse carries back.
 */
using System;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class LoadMoreRequest
    {
        public Guid RquestId { get; set; }

        public string ListId { get; set; }

        public int Offset { get; set; }

        public int Limit { get; set; }

        public bool ForceRefresh { get; set; }

        public string FilteringQuery { get; set; }
    }
}

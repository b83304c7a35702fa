/*
 * Copies a comment DTO field by field into a new Comment entity, with no checks or changes to any
 * value. The DTO's PersonToNotifyId is stored in the entity's PersonIdToNotify.
 */
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class CommentExtensions
    {
        public static Comment ToEntity(this CommentDTO commentDto)
        {
            return new Comment
            {
                Id = commentDto.Id,
                CreatedBy = commentDto.CreatedBy,
                CreationDate = commentDto.CreationDate,
                Description = commentDto.Description,
                PersonIdToNotify = commentDto.PersonToNotifyId
            };
        }
    }
}

/*
 * Wraps a CommentDTO as a scripting model linked to its Item, so that id, creator, date, text and
 * notify target read and write through the DTO.
 */
using System;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    public class Comment : BaseScriptingModel<Comment>
    {
        private readonly CommentDTO _commentDto;

        public override int Id => _commentDto.Id;
        public Item Item { get; set; }

        /// <summary>
        /// The DTO keeps CreatedBy as a string that int.Parse reads, so "42" gives 42 and a
        /// non-numeric value throws FormatException.
        /// </summary>
        public int CreatorId
        {
            get => int.Parse(_commentDto.CreatedBy);
            set => _commentDto.CreatedBy = value.ToString();
        }

        public DateTime Created
        {
            get => _commentDto.CreationDate;
            set => _commentDto.CreationDate = value;
        }

        public string Content
        {
            get => _commentDto.Description;
            set => _commentDto.Description = value;
        }

        /// <summary>
        /// A missing PersonToNotifyId reads as 0, so 0 and no one to notify look the same here.
        /// </summary>
        public int NotifyUserId
        {
            get => _commentDto.PersonToNotifyId.GetValueOrDefault();
            set => _commentDto.PersonToNotifyId = value;
        }

        public Comment()
        {
        }

        public Comment(CommentDTO commentDto, Item item)
        {
            _commentDto = commentDto;
            Item = item;
        }
    }
}

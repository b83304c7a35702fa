/*
 * A comment with id, creation time, text and author, plus an optional id of a person to notify.
 */
using System;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CommentDTO), 1)]
	public class CommentDTO : BaseDto
	{
		public int Id { get; set; }

		public DateTime CreationDate { get; set; }

		public string Description { get; set; }

		public string CreatedBy { get; set; }

		public int? PersonToNotifyId  { get; set; }
	}
}

/*
 * Item bookmark data that also points at one attachment by id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(AttachmentBookmarkDataDTO), 1)]
	public class AttachmentBookmarkDataDTO : ItemBookmarkDataDTOV1
	{
		public int AttachmentId { get; set; }
	}
}

/*
 * Version 2 attachment DTO, adding a nullable custom field id to V1.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(AttachmentDTO), 2)]
	public class AttachmentDTO : AttachmentDTOV1
	{
		public int? CustomFieldId { get; set; }
	}
}

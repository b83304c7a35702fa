/*
 * Version 2 upload request, adding an upload type and a custom field id, which is held here as a
 * string.
 */
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Enums;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(AttachmentUploadRequest), 2)]
	public class AttachmentUploadRequest : AttachmentUploadRequestV1
	{
		public AttachmentUploadType Type { get; set; }

		public string CustomFieldId { get; set; }
	}
}

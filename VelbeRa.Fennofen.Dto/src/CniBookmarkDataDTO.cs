/*
 * List bookmark data extended with a nullable parent id and a template item id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CniBookmarkDataDTO), 1)]
	public class CniBookmarkDataDTO : ListBookmarkDataDTOV1
	{
		public int? ParentId { get; set; }

		public int TemplateItemId { get; set; }

	}
}

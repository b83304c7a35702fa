/*
 * Version 4 of the bookmark DTO, adding a workspace screen label to V3.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(BookmarkDTO), 4)]
	public class BookmarkDTO: BookmarkDTOV3
	{
		public string WorkspaceScreenLabel { get; set; }
	}
}

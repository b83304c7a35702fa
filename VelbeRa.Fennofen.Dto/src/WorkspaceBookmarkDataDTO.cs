/*
 * Bookmark data naming a workspace by id; the base for selection and content tab bookmark data.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(WorkspaceBookmarkDataDTO), 1)]
	public class WorkspaceBookmarkDataDTO : BaseDto, IBookmarkDataDTO
	{
		public int WorkspaceId { get; set; }
	}
}

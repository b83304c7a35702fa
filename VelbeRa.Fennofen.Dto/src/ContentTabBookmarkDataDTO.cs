/*
 * Workspace bookmark data that also records a selection id for a content tab.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ContentTabBookmarkDataDTO), 1)]
	public class ContentTabBookmarkDataDTO : WorkspaceBookmarkDataDTO
	{
		public int SelectionId { get; set; }
	}
}

/*
 * Workspace bookmark data that also records a selection id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(SelectionBookmarkDataDTO), 1)]
	public class SelectionBookmarkDataDTO : WorkspaceBookmarkDataDTO
	{
		public int SelectionId { get; set; }
	}
}

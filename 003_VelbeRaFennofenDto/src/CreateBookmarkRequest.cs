using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// WorkspaceId is null for bookmarks that do not belong to a workspace.
	/// </summary>
	[DtoVersion(typeof(CreateBookmarkRequest), 2)]
	public class CreateBookmarkRequest : CreateBookmarkRequestV1
	{
		public int? WorkspaceId { get; set; }
	}
}

using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// WorkspaceId is null for bookmarks that do not belong to a workspace.
	/// </summary>
	[DtoVersion(typeof(CreateBookmarkRequest), 2)]
	public partial class CreateBookmarkRequest : CreateBookmarkRequestV1
	{
	}
}

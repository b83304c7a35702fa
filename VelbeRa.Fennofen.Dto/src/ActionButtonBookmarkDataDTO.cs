/*
 * Bookmark payload for an action button: its selection, list script and script ids, and whether
 * parameters are needed.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ActionButtonBookmarkDataDTO), 1)]
	public class ActionButtonBookmarkDataDTO : ItemBookmarkDataDTOV1
	{
		public int SelectionId { get; set; }

		public int ListScriptId { get; set; }

		public int ScriptId { get; set; }

		public bool HasParameters { get; set; }
	}
}

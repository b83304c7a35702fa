/*
 * Identifies a list script to run for one field of one item in a list, all by id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ItemScriptRequest), 1)]
	public class ItemScriptRequest : BaseDto
	{
		#region Public Properties

		public int ListScriptId { get; set; }

		public int FieldId { get; set; }

		public int ItemId { get; set; }

		public int ListId { get; set; }

		#endregion Public Properties
	}
}

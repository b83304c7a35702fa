/*
 * Result of an item script: a message and an ItemDTO.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ItemScriptResponse), 1)]
	public class ItemScriptResponse : BaseDto
	{
		#region Public Properties

		public string Message { get; set; }

		public ItemDTO Item { get; set; }

		#endregion Public Properties
	}
}

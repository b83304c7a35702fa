/*
 * Carries the item properties to write as a mutable list.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ItemUpdateRequest), 1)]
	public class ItemUpdateRequest : BaseDto
	{
		#region Public Properties

		public List<ItemPropertyDTO> Properties { get; set; }

		#endregion Public Properties
	}
}

/*
 * Holds a sequence of state transitions for an item.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ItemTransitionsDTO), 1)]
	public class ItemTransitionsDTO : BaseDto
	{
		#region Public Properties

		public IEnumerable<StateTransitionDTO> StateTransitionDTOs { get; set; }

		#endregion Public Properties
	}
}

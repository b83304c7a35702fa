/*
 * Model for creating an item: the properties to fill as a sequence, the target list's name and id,
 * and a flag that hides the create button.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CreateItemModel), 1)]
	public class CreateItemModel : BaseDto
	{
		#region Public Properties

		public IEnumerable<ItemPropertyDTO> Properties { get; set; }

		public string ListName { get; set; }

		public int ListId { get; set; }

		public bool HideCreateButton { get; set; }

		#endregion Public Properties
	}
}

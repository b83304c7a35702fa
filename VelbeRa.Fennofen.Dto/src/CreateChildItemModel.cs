/*
 * Model for creating a child item: a read-only list of properties to fill, the target list's name
 * and id, and a flag that hides the create button.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CreateChildItemModel), 1)]
	public class CreateChildItemModel : BaseDto
	{
		#region Public Properties

		public IReadOnlyList<ItemPropertyDTO> Properties { get; set; }

		public string ListName { get; set; }

		public int ListId { get; set; }

		public bool HideCreateButton { get; set; }

		#endregion Public Properties
	}
}

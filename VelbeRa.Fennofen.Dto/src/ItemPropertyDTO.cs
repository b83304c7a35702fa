/*
 * Version 4 item property, adding a count of child items to V3.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ItemPropertyDTO), 4)]
	public partial class ItemPropertyDTO: ItemPropertyDTOV3
	{
		#region Other Properties
		public int NumberOfChildItems { get; set; }
		#endregion
	}
}

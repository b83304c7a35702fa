using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 5 adds child items; ChildItems nests the same type, so the tree can be any depth.
	/// </summary>
	[DtoVersion(typeof(ItemDTO), 5)]
	public partial class ItemDTO: ItemDTOV4
	{
	}
}

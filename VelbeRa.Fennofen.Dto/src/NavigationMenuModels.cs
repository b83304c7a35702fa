/*
 * Navigation menu types: version 2 groups, items that point at a list by string id with a
 * smartlist flag, and a model whose group list starts empty, so callers can add without a null
 * check.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	//V2
	[DtoVersion(typeof(NavigationMenuGroup), 2)]
	public partial class NavigationMenuGroup : NavigationMenuGroupV1
	{
	}

	[DtoVersion(typeof(NavigationMenuItem), 1)]
	public class NavigationMenuItem : BaseDto
	{
		public string ListId { get; set; }
		public string Label { get; set; }
		public bool IsSmartlist { get; set; }
	}

	[DtoVersion(typeof(NavigationMenuModel), 1)]
	public class NavigationMenuModel : BaseDto
	{
		#region Public Properties

		public List<NavigationMenuGroup> Groups { get; set; } = new List<NavigationMenuGroup>();

		#endregion Public Properties
	}
}

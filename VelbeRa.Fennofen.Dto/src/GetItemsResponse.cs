/*
 * A read-only collection of items together with a timestamp held as a DateTimeOffset.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(GetItemsResponse), 1)]
	public class GetItemsResponse : BaseDto
	{
		#region Public Properties

		public IReadOnlyCollection<ItemDTO> Items { get; set; }

		public DateTimeOffset TimeStamp { get; set; }
		#endregion Public Properties
	}
}

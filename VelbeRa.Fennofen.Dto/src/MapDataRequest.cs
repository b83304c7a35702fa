/*
 * Request with a mutable list of markers and a last timestamp.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(MapDataRequest), 1)]
	public class MapDataRequest : BaseDto
	{
		#region Public Properties

		public IList<MarkerDTO> Markers { get; set; }

		public DateTime LastTimeStamp { get; set; }

		#endregion Public Properties
	}
}

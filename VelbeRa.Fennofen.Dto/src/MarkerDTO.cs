/*
 * One map point with longitude, latitude, a string id, a cluster size, a marker type and code, and
 * a color held as a string.
 */
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(MarkerDTO), 1)]
	public class MarkerDTO : BaseDto
	{
		#region Public Properties

		public double Longitude { get; set; }

		public double Latitude { get; set; }

		public string Id { get; set; }

		public int ClusterSize { get; set; }

		public MarkerType MarkerType { get; set; }

		public string MarkerCode { get; set; }

		public string Color { get; set; }
		#endregion Public Properties
	}
}

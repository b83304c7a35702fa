/*
 * A location whose coordinates may each be absent.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(LocationValue), 1)]
	public class LocationValue : BaseDto
	{
		#region Public Properties

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }

		/// <summary>
		/// True when either coordinate is missing, for example latitude 52.1 with a null longitude.
		/// </summary>
		public bool IsEmpty => !Latitude.HasValue || !Longitude.HasValue;

		#endregion Public Properties
	}
}

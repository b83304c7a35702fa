/*
 * A custom map marker image keyed by code, with an anchor point given by AnchorX and AnchorY and
 * the image as raw bytes.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CustomMapMarkerDTO), 1)]
	public class CustomMapMarkerDTO : BaseDto
	{
		#region Public Properties

		public string Code { get; set; }

		public int AnchorX { get; set; }

		public int AnchorY { get; set; }

		public byte[] Image { get; set; }

		#endregion Public Properties
	}
}

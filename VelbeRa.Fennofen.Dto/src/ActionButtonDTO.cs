/*
 * Version 2 of the action button DTO, adding an integer Color to V1.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ActionButtonDTO), 2)]
	public class ActionButtonDTO : ActionButtonDTOV1
	{
		public int Color { get; set; }
	}
}

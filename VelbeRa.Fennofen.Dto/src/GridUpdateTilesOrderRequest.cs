/*
 * Request to reorder a grid's tiles, given as an array of tile ids.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(GridUpdateTilesOrderRequest), 1)]
	public class GridUpdateTilesOrderRequest : BaseDto
	{

		public int GridId { get; set; }
		public int[] TileIds { get; set; }
	}
}

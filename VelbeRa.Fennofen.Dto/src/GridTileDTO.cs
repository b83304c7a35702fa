/*
 * Abstract tile base with an id and a tile type; because it cannot be created directly, Newtonsoft
 * reads it through GridTileDTOConverter.
 */
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Processing.Converters.AbstractClassConverters;

namespace VelbeRa.Fennofen.Dto
{
	[JsonConverter(typeof(GridTileDTOConverter))]
	[DtoVersion(typeof(GridTileDTO), 1)]
	public abstract class GridTileDTO : BaseDto
	{
		#region Public Properties

		public int TileId { get; set; }

		public GridTileType Type { get; set; }

		#endregion Public Properties
	}
}

/*
 * Abstract base for grids: an id, the grid type and a read-only tile collection;
 * DashboardCoverPageGridDTO sets GridType in its constructor.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(GridDTO), 1)]
	public abstract class GridDTO : BaseDto
	{
		#region Public Properties

		public int GridId { get; set; }

		public GridType GridType { get; set; }

		public IReadOnlyCollection<GridTileDTO> Tiles { get; set; }

		#endregion Public Properties
	}
}

/*
 * List bookmark data that also names one indicator by id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(IndicatorBookmarkDataDTO), 1)]
	public class IndicatorBookmarkDataDTO : ListBookmarkDataDTOV1
	{
		public int IndicatorId { get; set; }
	}
}

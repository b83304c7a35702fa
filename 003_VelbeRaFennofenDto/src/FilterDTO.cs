using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(FilterDTO), 2)]
	public class FilterDTO : FilterDTOV1
	{
		public bool HasFilteringCriteria { get; set; }
	}
}

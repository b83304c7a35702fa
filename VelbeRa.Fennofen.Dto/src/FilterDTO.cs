using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(FilterDTO), 2)]
	public partial class FilterDTO : FilterDTOV1
	{
	}
}

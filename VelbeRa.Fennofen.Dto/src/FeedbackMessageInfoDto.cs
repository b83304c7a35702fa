using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds a page identifier.
	/// </summary>
	[DtoVersion(typeof(FeedbackMessageInfoDto), 2)]
	public partial class FeedbackMessageInfoDto : FeedbackMessageInfoDtoV1
	{
	}
}

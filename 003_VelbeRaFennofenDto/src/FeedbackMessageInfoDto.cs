using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds a page identifier.
	/// </summary>
	[DtoVersion(typeof(FeedbackMessageInfoDto), 2)]
	public class FeedbackMessageInfoDto : FeedbackMessageInfoDtoV1
	{
		public string PageGuid { get; set; }
	}
}

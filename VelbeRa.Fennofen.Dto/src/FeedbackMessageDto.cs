using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds item and script ids.
	/// </summary>
	[DtoVersion(typeof(FeedbackMessageDto), 2)]
	public partial class FeedbackMessageDto : FeedbackMessageDtoV1
	{
		/// <summary>
		/// Starts empty so callers can add without checking for null.
		/// </summary>
		public new List<FeedbackMessageInfoDto> Messages { get; set; } = new List<FeedbackMessageInfoDto>();
	}
}

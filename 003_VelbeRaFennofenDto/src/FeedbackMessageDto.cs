using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds item and script ids.
	/// </summary>
	[DtoVersion(typeof(FeedbackMessageDto), 2)]
	public class FeedbackMessageDto : FeedbackMessageDtoV1
	{
		public int ItemId { get; set; }

		public int ListScriptId { get; set; }

		/// <summary>
		/// Both lists start empty so callers can add without checking for null.
		/// </summary>
		public List<Dictionary<string, object>> Data { get; set; } = new List<Dictionary<string, object>>();

		public List<FeedbackMessageInfoDto> Messages { get; set; } = new List<FeedbackMessageInfoDto>();
	}
}

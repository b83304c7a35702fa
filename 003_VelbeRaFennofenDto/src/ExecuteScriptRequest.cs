using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 3 adds FennofenListId as a string.
	/// </summary>
	[DtoVersion(typeof(ExecuteScriptRequest), 3)]
	public class ExecuteScriptRequest : ExecuteScriptRequestV2
	{
		public string FennofenListId { get; set; }

	}
}

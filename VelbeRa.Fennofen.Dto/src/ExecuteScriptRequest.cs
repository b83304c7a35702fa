using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 3 adds FennofenListId as a string.
	/// </summary>
	[DtoVersion(typeof(ExecuteScriptRequest), 3)]
	public partial class ExecuteScriptRequest : ExecuteScriptRequestV2
	{
	}
}

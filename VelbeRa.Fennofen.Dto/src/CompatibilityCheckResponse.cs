using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2; its members come from V1 and CompatibilityCheckResponse.Versions.cs, and this
	/// constructor takes the authentication type as the enum.
	/// </summary>
	[DtoVersion(typeof(CompatibilityCheckResponse), 2)]
	public partial class CompatibilityCheckResponse : CompatibilityCheckResponseV1
	{
		public CompatibilityCheckResponse(bool success, AuthenticationType type, string errorMessage, string serverVersion) : base(success, type.ToString(), errorMessage, serverVersion)
		{
		}
	}
}

using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Short JSON keys keep the response small; a rename on one side breaks matching with the
	/// other.
	/// </summary>
	[DtoVersion(typeof(CompatibilityCheckResponse), 2)]
	public class CompatibilityCheckResponse : CompatibilityCheckResponseV1
	{
		/// <summary>
		/// The same values are set again here because these properties hide those of the V1 base.
		/// </summary>
		public CompatibilityCheckResponse(bool success, AuthenticationType type, string errorMessage, string serverVersion) : base(success, type, errorMessage, serverVersion)
		{
			Success = success;
			ErrorMessage = errorMessage;
			AuthenticationType = type;
			ServerVersion = serverVersion;
		}

		[JsonProperty("s")]
		public bool Success { get; set; }

		[JsonProperty("e")]
		public string ErrorMessage { get; set; }

		[JsonProperty("sv")]
		public string ServerVersion { get; set; }

		[JsonProperty("a")]
		public AuthenticationType AuthenticationType { get; set; }

		/// <summary>
		/// Not set by the constructor, so it stays null unless assigned afterwards.
		/// </summary>
		[JsonProperty("f")]
		public FeaturesList Features { get; set; }
	}
}

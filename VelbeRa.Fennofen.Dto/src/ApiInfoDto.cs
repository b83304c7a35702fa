/*
 * Server information for clients: company name, API version and URL, plus a FeaturesList with
 * feature flags and DTO versions.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ApiInfoDto), 1)]
	public class ApiInfoDto : BaseDto
	{
		#region Public Properties

		public string CompanyName { get; set; }

		public string ApiVersion { get; set; }

		public string ApiUrl { get; set; }

		public FeaturesList Features { get; set; }

		#endregion Public Properties
	}
}

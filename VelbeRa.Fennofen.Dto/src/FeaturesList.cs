/*
 * Feature flags and a map from DTO full type name to version, serialized under the short names "f"
 * and "d"; both start empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Features;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(FeaturesList), 1)]
	public class FeaturesList : BaseDto
	{
		#region Public Properties

		[JsonProperty("f")]
		public List<Feature> Features { get; set; } = new List<Feature>();

		[JsonProperty("d")]
		public Dictionary<string, int> DtoVersions { get; set; } = new Dictionary<string, int>();
		#endregion Public Properties
	}
}

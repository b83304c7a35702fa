/*
 * Common base for the DTOs here; its version number is serialized under the JSON name "v".
 */
using Newtonsoft.Json;

namespace VelbeRa.Fennofen.Dto
{
	public class BaseDto
	{
		[JsonProperty("v")]
		public int DtoVersion { get; set; }
	}
}

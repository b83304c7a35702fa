/*
 * Immutable request holding a minimum server version and the client's supported AppVersion
 * patches, both set only through the constructor, which stores the array as passed.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(CompatibilityCheckRequest), 1)]
	public class CompatibilityCheckRequest : BaseDto
	{
		public CompatibilityCheckRequest(int minimumServerVersion, AppVersion[] clientSupportedPatches)
		{
			MinimumServerVersion = minimumServerVersion;
			ClientSupportedPatches = clientSupportedPatches;
		}

		public int MinimumServerVersion { get; }

		public AppVersion[] ClientSupportedPatches { get; }
	}
}

/*
 * Immutable version and patch pair; both values are set only by the constructor.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(AppVersion), 1)]
	public class AppVersion : BaseDto
	{
		public AppVersion(int version, int patch)
		{
			this.Version = version;
			this.Patch = patch;
		}

		public int Version { get; }

		public int Patch { get; }
	}
}

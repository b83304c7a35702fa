/*
 * Bundles API info, the user model and a token for a signed-in profile.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ProfileDto), 1)]
	public class ProfileDto : BaseDto
	{
		#region Public Properties

		public ApiInfoDto ApiInfo { get; set; }

		public UserModel UserInfo { get; set; }

		public string Token { get; set; }

		#endregion Public Properties
	}
}

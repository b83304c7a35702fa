/*
 * The signed-in user's model and an authentication token.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(LoginResponse), 1)]
	public class LoginResponse : BaseDto
	{
		#region Public Properties

		public UserModel User { get; set; }

		public string AuthenticationToken { get; set; }

		#endregion Public Properties
	}
}

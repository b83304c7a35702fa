/*
 * Login name and password sent to sign in.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(LoginRequest), 1)]
	public class LoginRequest : BaseDto
	{
		#region Public Properties

		public string Login { get; set; }

		public string Password { get; set; }

		#endregion Public Properties
	}
}

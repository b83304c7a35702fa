/*
 * Result of running a script: untyped data, a message, and a pulling mechanism key with an on/off
 * flag.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(ExecuteScriptResponse), 1)]
	public class ExecuteScriptResponse : BaseDto
	{
		#region Public Properties

		public object Data { get; set; }

		public string Message { get; set; }

		public string PullingMechanismKey { get; set; }

		public bool PullingMechanismEnabled { get; set; }

		#endregion Public Properties
	}
}

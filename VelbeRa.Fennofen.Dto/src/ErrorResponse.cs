using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds the exception type name.
	/// </summary>
	[DtoVersion(typeof(ErrorResponse), 2)]
	public partial class ErrorResponse : ErrorResponseV1
	{
	}
}

/*
 * Wraps a single enum value of type T as a versioned response.
 */
using System;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(EnumResponse<Enum>), 1)]
	public class EnumResponse<T> : BaseDto
		where T : Enum
	{
		public T EnumValue { get; set; }
	}
}

/*
 * Casts a BaseDto to a derived type; a wrong type throws InvalidCastException, and null passes
 * through as null.
 */
namespace VelbeRa.Fennofen.Dto
{
	public static class BaseDtoExtension
	{
		public static T ToType<T>(this BaseDto dto) where T : BaseDto
		{
			return (T) dto;
		}
	}
}

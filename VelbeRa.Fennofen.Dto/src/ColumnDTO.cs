using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 2 adds the field type of the column.
	/// </summary>
	[DtoVersion(typeof(ColumnDTO), 2)]
	public partial class ColumnDTO : ColumnDTOV1
	{
	}
}

using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 3 adds a filter and full item values.
	/// </summary>
	[DtoVersion(typeof(PickerModel), 3)]
	public partial class PickerModel : PickerModelV2
	{
    }
}

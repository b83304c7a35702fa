using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	/// <summary>
	/// Version 3 adds a filter and full item values.
	/// </summary>
	[DtoVersion(typeof(PickerModel), 3)]
	public class PickerModel : PickerModelV2
	{
		public FilterDTO Filter { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public List<ItemDTO> ItemValues { get; set; } = new List<ItemDTO>();
    }
}

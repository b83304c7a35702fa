/*
 * Marks the picker value model as DTO version 2 under converter key "pickerValueModel", adding
 * ExternalId to the V1 type.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	//V2
	[DtoVersion(typeof(PickerValueModel), 2)]
	[Processing.Converters.ConverterKey("pickerValueModel")]
	public class PickerValueModel : PickerValueModelV1
	{
		public string ExternalId { get; set; }
	}
}

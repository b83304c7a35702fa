using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents picker model.
    /// </summary>
    [ConverterKey("pickerModel")]
    [Converter(typeof(PickerModelConverter), 1)]
    [DeserializationProxy(typeof(PickerModel))]
    public class PickerModelV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets picker identifier.
        /// </summary>
        public string PickerId { get; set; }

        /// <summary>
        /// Gets or sets bool value indicating whether offline fetching is possible.
        /// </summary>
        public bool FetchFromServerIfPossible { get; set; }

        /// <summary>
        /// Gets or sets picker values.
        /// </summary>
        public List<PickerValueModel> Values { get; set; } = new List<PickerValueModel>();

        /// <summary>
        /// Gets or sets groups.
        /// </summary>
        public List<PickerGroupModel> Groups { get; set; } = new List<PickerGroupModel>();
    }

    /// <summary>
    /// A missing ShowAllValuesInOffline value is populated as false during deserialization.
    /// </summary>
    [ConverterKey("pickerModel")]
    public class PickerModelV2 : PickerModelV1
    {
        /// <summary>
        /// Gets or sets the value indicating whether the server should return all values in offline download.
        /// That is, not take into account the full picker approach limit and return everything.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool ShowAllValuesInOffline { get; set; }
    }

    /// <summary>
    /// The newest, version 3 shape. It adds item values and a filter.
    /// </summary>
    [ConverterKey("pickerModel")]
    public partial class PickerModel : PickerModelV2
    {
        /// <summary>
        /// Gets or sets the collection of item values (items for which the filter parameter query matched).
        /// If null (!= empty collection), it is filled-up after filter validation middle-ware by the corresponding filter-mapper call.
        /// </summary>
        public List<ItemDTO> ItemValues { get; set; } = new List<ItemDTO>();

        /// <summary>
        /// Holds the information used to compute dynamic picker values coming from the lookup
        /// filter provider.
        /// </summary>
        public FilterDTO Filter { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomSerialization | TestScenarios.CustomValidation)]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    [ConverterTest(3, "--Version 3", TestScenarios.SerializationRoundTrip)]
    internal class PickerModelConverter : BaseConverter<PickerModel, PickerModelV1>
    {
        public PickerModelConverter()
        { }
            public PickerModelConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override PickerModelV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<PickerModelV1>(dto);
                case 2:
                    return BaseDtoExtension.ToType<PickerModelV2>(dto);
                default:
                    return BaseDtoExtension.ToType<PickerModel>(dto);
            }
        }

        internal override PickerModelV1 GetToDto(int version, PickerModelV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new PickerModelV1();
                case 2:
                    return new PickerModelV2();
                default:
                    return new PickerModel();
            }
        }

        /// <summary>
        /// Groups and Values are shared by reference with the source.
        /// </summary>
        internal override void SetCommonProperties(PickerModelV1 fromDto, PickerModelV1 toDto)
        {
            toDto.Groups = fromDto.Groups;
            toDto.FetchFromServerIfPossible = fromDto.FetchFromServerIfPossible;
            toDto.PickerId = fromDto.PickerId;
            toDto.Values = fromDto.Values;
        }

        internal override void SetVersionSpecificProperties(int version, PickerModelV1 fromDto,
            PickerModelV1 toDto)
        {
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<PickerModelV2>(toDto);
                // A version 1 source defaults the flag to false.
                toDtoV2.ShowAllValuesInOffline = fromDto.DtoVersion == 1 ? false : BaseDtoExtension.ToType<PickerModelV2>(fromDto).ShowAllValuesInOffline;
            }

            if (version > 2)
            {
                var toDtoV3 = BaseDtoExtension.ToType<PickerModel>(toDto);
                // Sources at version 2 or below get an empty ItemValues list and a null Filter.
                // The null Filter means no dynamic lookup.
                toDtoV3.ItemValues = fromDto.DtoVersion <= 2 ? new List<ItemDTO>() : BaseDtoExtension.ToType<PickerModel>(fromDto).ItemValues;
                toDtoV3.Filter = fromDto.DtoVersion <= 2 ? null : BaseDtoExtension.ToType<PickerModel>(fromDto).Filter;
            }
        }
    }
}

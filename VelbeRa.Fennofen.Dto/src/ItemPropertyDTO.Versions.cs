using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents item property.
    /// </summary>
    [ConverterKey("itemPropertyDTO")]
    [Converter(typeof(ItemPropertyDTOConverter), 1)]
    [DeserializationProxy(typeof(ItemPropertyDTO))]
    public class ItemPropertyDTOV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets whether the value is read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the value is hidden.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets or sets whether the value is required.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets item identifier.
        /// </summary>
        public int? ItemId { get; set; }

        /// <summary>
        /// Gets or sets location value.
        /// </summary>
        public LocationValue LocationValue { get; set; }

        /// <summary>
        /// Gets or sets the picker identifier.
        /// </summary>
        public string PickerId { get; set; }

        /// <summary>
        /// Gets or sets the property identifier.
        /// </summary>
        public string PropertyId { get; set; }

        /// <summary>
        /// Gets or sets the label which is displayed on the screen.
        /// </summary>
        public string ScreenLabel { get; set; }

        /// <summary>
        /// Gets or sets the identifier of selected values.
        /// </summary>
        public List<int> SelectedValueIds { get; set; } = new List<int>();

        /// <summary>
        /// Gets or sets the toggle buttons.
        /// </summary>
        public List<ToggleButtonOption> ToggleButtonOptions { get; set; } = new List<ToggleButtonOption>();

        /// <summary>
        /// Gets or sets value type.
        /// </summary>
        public ItemFieldTypeDTO Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the value.
        /// </summary>
        public int? ValueId { get; set; }

    }
    /// <summary>
    /// Version 2 adds the external-source fields. A version 1 payload is upgraded with IsExternal
    /// set to false and an empty id list.
    /// </summary>
    [ConverterKey("itemPropertyDTO")]
    public class ItemPropertyDTOV2 : ItemPropertyDTOV1
    {
        /// <summary>
        /// Gets or sets the external selected ids
        /// </summary>
        public List<string> SelectedExternalIds { get; set; } =
            new List<string>();

        /// <summary>
        /// Whether the property source is internal (FENNOFEN) or external (SharePoint) 
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool IsExternal { get; set; }
    }

    /// <summary>
    /// SetDefaultValueByClient is populated as false when it is missing from the JSON.
    /// </summary>
    [ConverterKey("itemPropertyDTO")]
    public class ItemPropertyDTOV3 : ItemPropertyDTOV2
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool SetDefaultValueByClient { get; set; }
    }

    /// <summary>
    /// The newest version; its one added member, NumberOfChildItems, is in ItemPropertyDTO.cs.
    /// </summary>
    [ConverterKey("itemPropertyDTO")]
    public partial class ItemPropertyDTO : ItemPropertyDTOV3
    {
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--Version 2", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(3, "--Version 3", TestScenarios.SerializationRoundTrip)]
    internal class ItemPropertyDTOConverter : BaseConverter<ItemPropertyDTO, ItemPropertyDTOV1>
    {
        public ItemPropertyDTOConverter()
        { }
            public ItemPropertyDTOConverter(
            System.Collections.Generic.            Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// Versions 1 to 3 map to their own types. Any other version maps to ItemPropertyDTO.
        /// </summary>
        internal override ItemPropertyDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<ItemPropertyDTOV1>(dto);
                case 2:
                    return BaseDtoExtension.ToType<ItemPropertyDTOV2>(dto);
                case 3:
                    return BaseDtoExtension.ToType<ItemPropertyDTOV3>(dto);
                default:
                    return BaseDtoExtension.ToType<ItemPropertyDTO>(dto);
            }
        }

        internal override ItemPropertyDTOV1 GetToDto(int version, ItemPropertyDTOV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ItemPropertyDTOV1();
                case 2:
                    return new ItemPropertyDTOV2();
                case 3:
                    return new ItemPropertyDTOV3();
                default:
                    return new ItemPropertyDTO();
            }
        }

        internal override void SetCommonProperties(ItemPropertyDTOV1 fromDto, ItemPropertyDTOV1 toDto)
        {
            toDto.Code = fromDto.Code;
            toDto.Description = fromDto.Description;
            toDto.IsReadOnly = fromDto.IsReadOnly;
            toDto.IsHidden = fromDto.IsHidden;
            toDto.IsRequired = fromDto.IsRequired;
            toDto.ItemId = fromDto.ItemId;
            toDto.LocationValue = fromDto.LocationValue;
            toDto.PickerId = fromDto.PickerId;
            toDto.PropertyId = fromDto.PropertyId;
            toDto.ScreenLabel = fromDto.ScreenLabel;
            // The selection and toggle lists are shared by reference with the source.
            toDto.SelectedValueIds = fromDto.SelectedValueIds;
            toDto.ToggleButtonOptions = fromDto.ToggleButtonOptions;
            toDto.Type = fromDto.Type;
            toDto.Value = fromDto.Value;
            toDto.ValueId = fromDto.ValueId;
        }

        internal override void SetVersionSpecificProperties(int version, ItemPropertyDTOV1 fromDto,
            ItemPropertyDTOV1 toDto)
        {
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<ItemPropertyDTOV2>(toDto);
                toDtoV2.IsExternal = fromDto.DtoVersion == 1 ? false : BaseDtoExtension.ToType<ItemPropertyDTOV2>(fromDto).IsExternal;
                // A version 1 source gets a fresh empty list, so SelectedExternalIds is not null
                // after an upgrade.
                toDtoV2.SelectedExternalIds = fromDto.DtoVersion == 1
                    ? new List<string>()
                    : BaseDtoExtension.ToType<ItemPropertyDTOV2>(fromDto).SelectedExternalIds;
            }

            if (version > 2)
            {
                var toDtoV3 = BaseDtoExtension.ToType<ItemPropertyDTOV3>(toDto);
                // Sources at version 2 or below default to false.
                toDtoV3.SetDefaultValueByClient = fromDto.DtoVersion <= 2 ? false : BaseDtoExtension.ToType<ItemPropertyDTOV3>(fromDto).SetDefaultValueByClient;
            }
        }
    }
}

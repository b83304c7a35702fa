using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    ///     This class represents filter applied over a set of items.
    /// </summary>
    [ConverterKey("filterDTO")]
    [Converter(typeof(FilterDTOConverter), 1)]
    [DeserializationProxy(typeof(FilterDTO))]
    public class FilterDTOV1 : BaseDto
    {
        /// <summary>
        ///     Gets or sets list criterias.
        /// </summary>
        public List<Criteria> Criterias { get; set; } = new List<Criteria>();

        /// <summary>
        ///     Gets or sets current page.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        ///     Gets or sets the number of items displayed per page.
        /// </summary>
        public int ItemsPerPage { get; set; }

        /// <summary>
        ///     Gets or sets the total number of items (without paging).
        /// </summary>
        public int TotalNumberOfItems { get; set; }
    }

    /// <summary>
    /// The flag exists because an empty Criterias list did not arrive as an empty array. Receivers
    /// should check it rather than rely on Criterias being empty.
    /// </summary>
    [ConverterKey("filterDTO")]
    public partial class FilterDTO : FilterDTOV1
    {
        /// <summary>
        ///     Gets or sets has filtering criteria flag.
        ///     This is required because Criterias were not transported empty array.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool HasFilteringCriteria { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--Version 2", TestScenarios.SerializationRoundTrip)]
    internal class FilterDTOConverter : BaseConverter<FilterDTO, FilterDTOV1>
    {
        public FilterDTOConverter()
        { }
            public FilterDTOConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// Any version other than 1 is read as FilterDTO.
        /// </summary>
        internal override FilterDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<FilterDTOV1>(dto);
                default:
                    return BaseDtoExtension.ToType<FilterDTO>(dto);
            }
        }

        internal override FilterDTOV1 GetToDto(int version, FilterDTOV1 dto)
        {
            switch (version)
            {
                case 1:
                    return new FilterDTOV1();
                default:
                    return new FilterDTO();
            }
        }

        internal override void SetCommonProperties(FilterDTOV1 fromDto, FilterDTOV1 toDto)
        {
            // The criteria list is shared by reference between the source and the target, not
            // copied.
            toDto.Criterias = fromDto.Criterias;
            toDto.CurrentPage = fromDto.CurrentPage;
            toDto.ItemsPerPage = fromDto.ItemsPerPage;
            toDto.TotalNumberOfItems = fromDto.TotalNumberOfItems;
        }

        internal override void SetVersionSpecificProperties(int version, FilterDTOV1 fromDto, FilterDTOV1 toDto)
        {

            // Only a version 1 source gets here (a conversion to the source's own version returns it
            // unchanged), and version 1 has no HasFilteringCriteria, so it is false.
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<FilterDTO>(toDto);
                toDtoV2.HasFilteringCriteria = false;
            }
        }
    }
}

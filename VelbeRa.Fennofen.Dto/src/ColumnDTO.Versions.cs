/*
 * Column definitions exist in two versions: ColumnDTOV1 has a field code, a label and a width, and
 * the latest ColumnDTO adds FieldType. ColumnDTOConverter maps a column between these versions
 * through four overrides that its BaseConverter base calls. GetFromDto views the incoming dto as
 * the class that matches its DtoVersion, and GetToDto creates an empty object of the target
 * version's class. SetCommonProperties then copies the three shared fields, and
 * SetVersionSpecificProperties fills FieldType when the target is above version 1.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    [ConverterKey("columnDTO")]
    public partial class ColumnDTO: ColumnDTOV1
    {
        /// <summary>
        /// This member exists only in version 2. A version 1 column gets its value from
        /// SetVersionSpecificProperties.
        /// </summary>
        public ItemFieldTypeDTO FieldType { get; set; }
    }

    [ConverterKey("columnDTO")]
    [Converter(typeof(ColumnDTOConverter), 1)]
    [DeserializationProxy(typeof(ColumnDTO))]
    public class ColumnDTOV1: BaseDto
    {
        /// <summary>
        ///     Code used to identify fields (columns)
        /// </summary>
        public string FieldCode { get; set; }

        /// <summary>
        ///     Text label presented to the user as column name
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Property representing the column width
        /// </summary>
        public double Width { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--Version 2", TestScenarios.SerializationRoundTrip)]
    internal class ColumnDTOConverter : BaseConverter<ColumnDTO, ColumnDTOV1>
    {
        public ColumnDTOConverter()
        { }
            /// <summary>
            /// This constructor passes the version-to-class map, the latest class and the version
            /// to BaseConverter unchanged.
            /// </summary>
            public ColumnDTOConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override ColumnDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    // A DtoVersion of 1 is the only value that keeps the plain V1 view.
                    return BaseDtoExtension.ToType<ColumnDTOV1>(dto);
                default:
                    // Any other DtoVersion, including 0 or a number above 2, is treated as the
                    // latest ColumnDTO.
                    return BaseDtoExtension.ToType<ColumnDTO>(dto);
            }
        }

        internal override ColumnDTOV1 GetToDto(int version, ColumnDTOV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ColumnDTOV1();
                default:
                    // Any target other than 1 gets a ColumnDTO. For example, a target of 2, or of
                    // 5, both build one.
                    return new ColumnDTO();
            }
        }

        internal override void SetCommonProperties(ColumnDTOV1 fromDto, ColumnDTOV1 toDto)
        {
            // These are plain assignments, so the string references are shared with the source and
            // Width is copied as a double.
            toDto.FieldCode = fromDto.FieldCode;
            toDto.Label = fromDto.Label;
            toDto.Width = fromDto.Width;
        }

        internal override void SetVersionSpecificProperties(int version, ColumnDTOV1 fromDto, ColumnDTOV1 toDto)
        {
            // Only a version 1 source gets here (a conversion to the source's own version returns it
            // unchanged), and version 1 has no FieldType, so it is set to Text.
            if (version > 1)
            {
                // The ColumnDTO view relies on toDto being the object GetToDto creates for targets
                // above 1.
                var toDtoV2 = BaseDtoExtension.ToType<ColumnDTO>(toDto);
                toDtoV2.FieldType = ItemFieldTypeDTO.Text;
            }
        }
    }
}

/*
 * Converts script parameter DTOs among three versions: ScriptParameterDTOV1, ScriptParameterDTOV2
 * and the latest ScriptParameterDTO, all handled through the V1 type. GetFromDto types the source
 * by its DtoVersion, and GetToDto creates an empty target for the requested version. The five
 * shared fields are copied for every version. IsRequired is set from version 2 and Explanation
 * from version 3, each behind a version check.
 */
namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    internal class ScriptParameterDTOConverter : BaseConverter<ScriptParameterDTO, ScriptParameterDTOV1>
    {
        public ScriptParameterDTOConverter()
        {
        }

        public ScriptParameterDTOConverter(System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override ScriptParameterDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return dto.ToType<ScriptParameterDTOV1>();
                case 2:
                    return dto.ToType<ScriptParameterDTOV2>();
                // Every DtoVersion other than 1 or 2, including values below 1, is read as the
                // latest class.
                default:
                    return dto.ToType<ScriptParameterDTO>();
            }
        }

        internal override ScriptParameterDTOV1 GetToDto(int version, ScriptParameterDTOV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ScriptParameterDTOV1();
                case 2:
                    return new ScriptParameterDTOV2();
                default:
                    return new ScriptParameterDTO();
            }
        }

        internal override void SetCommonProperties(ScriptParameterDTOV1 fromDto, ScriptParameterDTOV1 toDto)
        {
            toDto.ParameterId = fromDto.ParameterId;
            toDto.Type = fromDto.Type;
            toDto.ScreenLabel = fromDto.ScreenLabel;
            toDto.Picker = fromDto.Picker;
            toDto.Value = fromDto.Value;
        }

        internal override void SetVersionSpecificProperties(int version, ScriptParameterDTOV1 fromDto,
            ScriptParameterDTOV1 toDto)
        {
            if (version > 1)
            {
                // A version 1 source has no IsRequired, so the target gets false. For example,
                // converting version 1 to 3 gives IsRequired false and Explanation empty.
                toDto.ToType<ScriptParameterDTOV2>().IsRequired = fromDto.DtoVersion != 1 &&
                                                                  fromDto.ToType<ScriptParameterDTOV2>().IsRequired;
            }

            if (version > 2)
            {
                // Sources at version 2 or lower have no Explanation, so the target gets an empty
                // string rather than null.
                toDto.ToType<ScriptParameterDTO>().Explanation = fromDto.DtoVersion <= 2
                    ? string.Empty
                    : fromDto.ToType<ScriptParameterDTO>().Explanation;
            }
        }
    }
}

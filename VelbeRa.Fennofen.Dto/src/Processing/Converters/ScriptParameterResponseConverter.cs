using System.Collections.Generic;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    /// <summary>
    /// Converter class for the script parameter response
    /// </summary>
    internal class ScriptParameterResponseConverter : BaseConverter<ScriptParameterResponse, ScriptParameterResponseV1>
    {
        public ScriptParameterResponseConverter()
        {
        }

        public ScriptParameterResponseConverter(Dictionary<int, System.Type> classes, System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override ScriptParameterResponseV1 GetFromDto(BaseDto dto)
        {
            // Any DtoVersion other than 1 is read as the latest response.
            return dto.DtoVersion == 1 ? dto.ToType< ScriptParameterResponseV1>() : dto.ToType<ScriptParameterResponse>();
        }

        internal override ScriptParameterResponseV1 GetToDto(int version, ScriptParameterResponseV1 fromDto)
        {
            return version == 1 ? new ScriptParameterResponseV1() : new ScriptParameterResponse();
        }

        internal override void SetCommonProperties(ScriptParameterResponseV1 fromDto, ScriptParameterResponseV1 toDto)
        {
            // The Parameters reference is assigned, so both objects share the same collection.
            toDto.Parameters = fromDto.Parameters;
        }

        internal override void SetVersionSpecificProperties(int version, ScriptParameterResponseV1 fromDto,
            ScriptParameterResponseV1 toDto)
        {
            if (version > 1)
            {
                // Only a version 1 source gets here (a conversion to the source's own version
                // returns it unchanged), and it has no Title or Description.
                toDto.ToType<ScriptParameterResponse>().Title = null;
                toDto.ToType<ScriptParameterResponse>().Description = null;
            }
        }
    }
}

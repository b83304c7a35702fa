using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents request for executing script associated with a list.
    /// </summary>
    [ConverterKey("executeScriptRequest")]
    [Converter(typeof(ExecuteScriptRequestConverter), 1)]
    [DeserializationProxy(typeof(ExecuteScriptRequest))]
    public class ExecuteScriptRequestV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets the id of the field which triggered the script execution.
        /// </summary>
        public int FieldId { get; set; }

        /// <summary>
        /// Gets or sets the id of item.
        /// Required to resolve ListScript on server.
        /// </summary>
        public int ItemId { get; set; }

        /// <summary>
        /// Gets or sets the id of list.
        /// Required to resolve ListScript on server.
        /// </summary>
        public int ListId { get; set; }

        /// <summary>
        /// Gets or sets the id of list script.
        /// Required server-side for simple lookup of pre-resolved ListScript.
        /// </summary>
        public int ListScriptId { get; set; }

        /// <summary>
        /// Gets or sets a collection of script context parameters.
        /// </summary>
        public List<ScriptParameterDTOV1> Parameters { get; set; } = new List<ScriptParameterDTOV1>();
    }

    /// <summary>
    /// This intermediate version adds only PageGuid. FennofenListId arrives in version 3
    /// (ExecuteScriptRequest).
    /// </summary>
    [ConverterKey("executeScriptRequest")]
    public class ExecuteScriptRequestV2 : ExecuteScriptRequestV1
    {
        /// <summary>
        /// Gets or sets the screen GUID.
        /// </summary>
        public string PageGuid { get; set; }
    }

    /// <summary>
    /// This is the newest, version 3 shape.
    /// </summary>
    [ConverterKey("executeScriptRequest")]
    public partial class ExecuteScriptRequest : ExecuteScriptRequestV2
    {
        /// <summary>
        /// Gets or sets the id of list.
        /// Needed to avoid duplicate fennofenIds on server, by incrementing each list by a certain amount.
        /// </summary>
        public string FennofenListId { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomSerialization | TestScenarios.CustomValidation)]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    [ConverterTest(3, "--Version 3", TestScenarios.SerializationRoundTrip)]
    internal class ExecuteScriptRequestConverter: BaseConverter<ExecuteScriptRequest, ExecuteScriptRequestV1>
    {
        public ExecuteScriptRequestConverter()
        { }
            public ExecuteScriptRequestConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// Versions 1 and 2 get their own types. Anything else is treated as version 3.
        /// </summary>
        internal override ExecuteScriptRequestV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<ExecuteScriptRequestV1>(dto);
                case 2:
                    return BaseDtoExtension.ToType<ExecuteScriptRequestV2>(dto);
                default:
                    return BaseDtoExtension.ToType<ExecuteScriptRequest>(dto);
            }
        }

        internal override ExecuteScriptRequestV1 GetToDto(int version, ExecuteScriptRequestV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ExecuteScriptRequestV1();
                case 2:
                    return new ExecuteScriptRequestV2();
                default:
                    return new ExecuteScriptRequest();
            }
        }

        internal override void SetCommonProperties(ExecuteScriptRequestV1 fromDto, ExecuteScriptRequestV1 toDto)
        {
            toDto.FieldId = fromDto.FieldId;
            toDto.ItemId = fromDto.ItemId;
            toDto.ListId = fromDto.ListId;
            toDto.ListScriptId = fromDto.ListScriptId;
            // Each script parameter is converted to the compatible version on its own. This throws
            // if Parameters is null, which cannot happen while the initializer default is kept.
            toDto.Parameters = fromDto.Parameters.Select(s => DtoConfigurator.DtoConverter.ConvertToCompatible<ScriptParameterDTOV1>(s))
                .ToList();
        }

        internal override void SetVersionSpecificProperties(int version, ExecuteScriptRequestV1 fromDto,
            ExecuteScriptRequestV1 toDto)
        {
            // The version checks are cumulative. A target of version 3 passes through both blocks,
            // so V2 fields are set before V3 fields.
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<ExecuteScriptRequestV2>(toDto);
                // Sources older than the field get an empty string, not null.
                toDtoV2.PageGuid = fromDto.DtoVersion == 1 ? string.Empty : BaseDtoExtension.ToType<ExecuteScriptRequestV2>(fromDto).PageGuid;
            }

            if (version > 2)
            {
                var toDtoV3 = BaseDtoExtension.ToType<ExecuteScriptRequest>(toDto);
                // Sources from versions 1 and 2 have no FennofenListId, so it defaults to an empty
                // string.
                toDtoV3.FennofenListId = fromDto.DtoVersion <= 2 ? string.Empty : BaseDtoExtension.ToType<ExecuteScriptRequest>(fromDto).FennofenListId;
            }
        }
    }
}

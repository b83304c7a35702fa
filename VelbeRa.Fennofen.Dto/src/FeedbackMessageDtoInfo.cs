/*
 * A feedback message entry exists in two versions: FeedbackMessageInfoDtoV1 holds a log Level and
 * the Message text, and the latest FeedbackMessageInfoDto adds PageGuid. When the JSON omits
 * PageGuid, deserialization fills it with an empty string. FeedbackMessageInfoDtoConverter selects
 * the class for each version, copies Level and Message, and sets PageGuid on upgrade.
 * FeedbackMessageDtoConverter uses it to convert every nested message in a feedback message.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents feedback message info.
    /// </summary>
    [ConverterKey("feedbackMessageInfoDto")]
    [Converter(typeof(FeedbackMessageInfoDtoConverter), 1)]
    [DeserializationProxy(typeof(FeedbackMessageInfoDto))]
    public class FeedbackMessageInfoDtoV1 : BaseDto
    {
        /// <summary>
        /// Enumeration representing log levels.
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }
    }

    [ConverterKey("feedbackMessageInfoDto")]
    public partial class FeedbackMessageInfoDto : FeedbackMessageInfoDtoV1
    {
        /// <summary>
        /// Used for storing page GUID to allow cross-page bindings
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string PageGuid { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomSerialization | TestScenarios.CustomValidation )]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    [ConverterTest(3, "--Version 3", TestScenarios.SerializationRoundTrip)]
    internal class FeedbackMessageInfoDtoConverter : BaseConverter<FeedbackMessageInfoDto, FeedbackMessageInfoDtoV1>
    {
        public FeedbackMessageInfoDtoConverter()
        { }
            /// <summary>
            /// This constructor forwards the version-to-class map, the latest class and the version
            /// to BaseConverter.
            /// </summary>
            public FeedbackMessageInfoDtoConverter(
            System.Collections.            Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override FeedbackMessageInfoDtoV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    // Only DtoVersion 1 is viewed as FeedbackMessageInfoDtoV1.
                    return BaseDtoExtension.ToType<FeedbackMessageInfoDtoV1>(dto);
                default:
                    // Any other DtoVersion, including values above 2, is viewed as the latest
                    // class.
                    return BaseDtoExtension.ToType<FeedbackMessageInfoDto>(dto);
            }
        }

        internal override FeedbackMessageInfoDtoV1 GetToDto(int version, FeedbackMessageInfoDtoV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new FeedbackMessageInfoDtoV1();
                default:
                    // Any target other than 1 builds a FeedbackMessageInfoDto, so ConvertToLatest
                    // results can always hold PageGuid.
                    return new FeedbackMessageInfoDto();
            }
        }

        /// <summary>
        /// The message-info format has just these two version 1 fields, Level and Message.
        /// </summary>
        internal override void SetCommonProperties(FeedbackMessageInfoDtoV1 fromDto, FeedbackMessageInfoDtoV1 toDto)
        {
            toDto.Level = fromDto.Level;
            toDto.Message = fromDto.Message;
        }

        internal override void SetVersionSpecificProperties(int version, FeedbackMessageInfoDtoV1 fromDto, FeedbackMessageInfoDtoV1 toDto)
        {
            // Only a version 1 source gets here (a conversion to the source's own version returns it
            // unchanged), and it has no PageGuid, so it is set to empty.
            if (version > 1)
            {
                // The FeedbackMessageInfoDto view relies on toDto being the object GetToDto
                // creates for targets above 1.
                var toDtoV2 = BaseDtoExtension.ToType<FeedbackMessageInfoDto>(toDto);
                // An empty string matches the DefaultValue("") that deserialization uses for a
                // missing PageGuid, so an upgraded message looks the same as a freshly
                // deserialized one.
                toDtoV2.PageGuid = string.Empty;
            }
        }
    }
}

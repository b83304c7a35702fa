/*
 * Feedback messages exist in two class versions. FeedbackMessageDtoV1 carries Json, Error, Data
 * and a list of FeedbackMessageInfoDtoV1 messages. The latest FeedbackMessageDto adds ItemId and
 * ListScriptId, and deserialization fills both with -1 when the JSON omits them.
 * FeedbackMessageDtoConverter copies the three scalar fields in SetCommonProperties. It leaves the
 * nested messages to SetVersionSpecificProperties, which passes each message through the
 * message-info conversion so that the nested entries match the target's version.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents feedback message.
    /// </summary>
    [ConverterKey("feedbackMessageDto")]
    [Converter(typeof(FeedbackMessageDtoConverter), 1)]
    [DeserializationProxy(typeof(FeedbackMessageDto))]
    public class FeedbackMessageDtoV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets the item JSON (encoded).
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Gets or sets the list of message infos.
        /// </summary>
        public List<FeedbackMessageInfoDtoV1> Messages { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public string Data { get; set; }
    }

    [ConverterKey("feedbackMessageDto")]
    public partial class FeedbackMessageDto : FeedbackMessageDtoV1
    {
        /// <summary>
        /// Gets or sets the item identifier.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(-1)]
        public int ItemId { get; set; }

        /// <summary>
        /// Defines LS.Id for whom this message is targeted (Discarded by front-end if it doesn"t match current list-script).
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(-1)] 
        public int ListScriptId { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomSerialization | TestScenarios.CustomValidation)]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    [ConverterTest(3, "--Version 3", TestScenarios.SerializationRoundTrip)]
    internal class FeedbackMessageDtoConverter : BaseConverter<FeedbackMessageDto, FeedbackMessageDtoV1>
    {
        public FeedbackMessageDtoConverter()
        { }
            public FeedbackMessageDtoConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override FeedbackMessageDtoV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<FeedbackMessageDtoV1>(dto);
                default:
                    return BaseDtoExtension.ToType<FeedbackMessageDto>(dto);
            }
        }

        internal override FeedbackMessageDtoV1 GetToDto(int version, FeedbackMessageDtoV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new FeedbackMessageDtoV1();
                default:
                    return new FeedbackMessageDto();
            }
        }

        /// <summary>
        /// Messages is not copied here. It is rebuilt in SetVersionSpecificProperties so that each
        /// entry takes the target's message version instead of sharing the source list.
        /// </summary>
        internal override void SetCommonProperties(FeedbackMessageDtoV1 fromDto, FeedbackMessageDtoV1 toDto)
        {
            toDto.Json = fromDto.Json;
            toDto.Error = fromDto.Error;
            toDto.Data = fromDto.Data;
        }

        /// <summary>
        /// An upgrade to a target above 1 resets the two ids and converts every message to the
        /// latest version. Any other target falls through to the version 1 downgrade below. In both
        /// paths, a null Messages list stays null because of the ?. operator.
        /// </summary>
        internal override void SetVersionSpecificProperties(int version, FeedbackMessageDtoV1 fromDto, FeedbackMessageDtoV1 toDto)
        {
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<FeedbackMessageDto>(toDto);
                // The value -1 is the same one DefaultValue gives these fields on deserialization,
                // so upgraded and deserialized messages agree. Any ids in the source are not
                // carried over.
                toDtoV2.ItemId = -1;
                toDtoV2.ListScriptId = -1;
                // ConvertToLatest yields FeedbackMessageInfoDto objects, and these fit the list
                // because that class derives from FeedbackMessageInfoDtoV1.
                toDtoV2.Messages = fromDto.Messages?.Select(s=>DtoConfigurator.DtoConverter.ConvertToLatest<FeedbackMessageInfoDto>(s)).ToList();
                // This return keeps an upgrade from also running the downgrade branch below.
                return;
            }

            // This branch is reached only for a target of 1 or lower. It looks up the converter
            // registered for the message-info type.
            var converter = DtoConfigurator.DtoConverter.GetConverter<FeedbackMessageInfoDtoV1>();
            // The source is viewed as FeedbackMessageDto, so this branch expects a latest-version
            // source. Each message is converted to version 1 and then viewed as
            // FeedbackMessageInfoDtoV1 to fit the version 1 list.
            toDto.Messages = BaseDtoExtension.ToType<FeedbackMessageDto>(fromDto).Messages?.Select(s=> BaseDtoExtension.ToType<FeedbackMessageInfoDtoV1>(converter.ConvertBetweenVersions(s, 1))).ToList();
        }
    }
}

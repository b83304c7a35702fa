using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents error response sent from the server.
    /// </summary>
    [ConverterKey("errorResponse")]
    public partial class ErrorResponse: ErrorResponseV1
    {
        /// <summary>
        ///     Exception type to ensure correct deserialization on client side
        ///     as in V1 we don't support custom exceptions there
        /// </summary>
        public string ExceptionType { get; set; }
    }

    /// <summary>
    /// Version 1 of the error message. It registers the converter and names ErrorResponse as the
    /// deserialization proxy.
    /// </summary>
    [ConverterKey("errorResponse")]
    [Converter(typeof(ErrorResponseConverter), 1)]
    [DeserializationProxy(typeof(ErrorResponse))]
    public class ErrorResponseV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets stack trace.
        /// </summary>
        public string StackTrace { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    internal class ErrorResponseConverter: BaseConverter<ErrorResponse, ErrorResponseV1>
    {
        public ErrorResponseConverter()
        { }
            public ErrorResponseConverter(
                System.Collections.Generic.Dictionary<int, System.Type> classes,
                System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// Any version other than 1 is read as the newest ErrorResponse.
        /// </summary>
        internal override ErrorResponseV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<ErrorResponseV1>(dto);
                default:
                    return BaseDtoExtension.ToType<ErrorResponse>(dto);
            }
        }

        internal override ErrorResponseV1 GetToDto(int version, ErrorResponseV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ErrorResponseV1();
                default:
                    return new ErrorResponse();
            }
        }

        /// <summary>
        /// Only the version 1 fields are copied here.
        /// </summary>
        internal override void SetCommonProperties(ErrorResponseV1 fromDto, ErrorResponseV1 toDto)
        {
            toDto.ErrorMessage = fromDto.ErrorMessage;
            toDto.StackTrace = fromDto.StackTrace;
        }

        internal override void SetVersionSpecificProperties(int version, ErrorResponseV1 fromDto, ErrorResponseV1 toDto)
        {
            if (version > 1)
            {
                // Only a version 1 source gets here, and it has no ExceptionType, so it is cleared.
                // The client then falls back to its generic exception handling.
                BaseDtoExtension.ToType<ErrorResponse>(toDto).ExceptionType = null;
            }
        }
    }
}

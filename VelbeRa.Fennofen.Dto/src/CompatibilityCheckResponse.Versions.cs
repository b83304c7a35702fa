using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents compatibility check response sent from the server.
    /// </summary>
    [ConverterKey("compatibilityCheckResponse")]
    [Converter(typeof(CompatibilityCheckResponseConverter), 1)]
    [DeserializationProxy(typeof(CompatibilityCheckResponse))]
    public class CompatibilityCheckResponseV1 : BaseDto
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="CompatibilityCheckResponseV1"/> class.
        /// </summary>
        public CompatibilityCheckResponseV1()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="CompatibilityCheckResponseV1"/> class.
        /// </summary>
        /// <param name="success">The <see cref="bool"/> value indicating success.</param>
        /// <param name="authenticationType">The <see cref="string"/> authentication type.</param>
        /// <param name="errorMessage">The <see cref="string"/> error message.</param>
        /// <param name="serverVersion">The <see cref="string"/> server version.</param>
        public CompatibilityCheckResponseV1(bool success, string authenticationType, string errorMessage, string serverVersion)
        {
            this.Success = success;
            this.AuthenticationType = authenticationType;
            this.ErrorMessage = errorMessage;
            this.ServerVersion = serverVersion;
        }

        /// <summary>
        /// Gets or sets the <see cref="bool"/> value indicating success.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="string"/> authentication type.
        /// </summary>
        public string AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="string"/> error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="string"/> server version.
        /// </summary>
        public string ServerVersion { get; set; }
    }

    /// <summary>
    /// The newest response adds Features. CompatibilityCheckResponseV1 names this class as its
    /// deserialization proxy.
    /// </summary>
    [ConverterKey("compatibilityCheckResponse")]
    public partial class CompatibilityCheckResponse : CompatibilityCheckResponseV1
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="CompatibilityCheckResponse"/> class.
        /// </summary>
        public CompatibilityCheckResponse()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="CompatibilityCheckResponse"/> class.
        /// </summary>
        /// <param name="success">The <see cref="bool"/> value indicating success.</param>
        /// <param name="authenticationType">The <see cref="string"/> authentication type.</param>
        /// <param name="errorMessage">The <see cref="string"/> error message.</param>
        /// <param name="serverVersion">The <see cref="string"/> server version.</param>
        public CompatibilityCheckResponse(bool success, string authenticationType, string errorMessage, string serverVersion)
            : base(success, authenticationType, errorMessage, serverVersion)
        {
        }

        /// <summary>
        /// Gets or sets supported features
        /// </summary>
        public FeaturesList Features { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomSerialization | TestScenarios.CustomValidation)]
    [ConverterTest(2, "--version 2", TestScenarios.Serialization | TestScenarios.SerializationRoundTrip )]
    internal class CompatibilityCheckResponseConverter : BaseConverter<CompatibilityCheckResponse, CompatibilityCheckResponseV1>
    {
        public CompatibilityCheckResponseConverter()
        { }
            public CompatibilityCheckResponseConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// This override handles the 1-to-2 and 2-to-1 cases directly. Any other pair, including a
        /// conversion to the same version, returns the input object unchanged.
        /// </summary>
        internal override BaseDto ConvertBetweenVersionLocal(BaseDto dto, int version)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    if (version == 2)
                    {
                        // An upgrade from version 1 always gets an empty FeaturesList, never null,
                        // because a version 1 sender has no feature information.
                        var convertTo = BaseDtoExtension.ToType<CompatibilityCheckResponseV1>(dto);
                        return new CompatibilityCheckResponse(convertTo.Success, convertTo.AuthenticationType, convertTo.ErrorMessage, convertTo.ServerVersion)
                        {
                            Features = new FeaturesList()
                        };
                    }
                    // Without this break, control would fall into the return of the unchanged dto
                    // below.
                    break;
                case 2:
                    if (version == 1)
                    {
                        // A downgrade drops Features. The four shared values travel through the
                        // version 1 constructor.
                        var convertTo = BaseDtoExtension.ToType<CompatibilityCheckResponse>(dto);
                        return new CompatibilityCheckResponseV1(convertTo.Success, convertTo.AuthenticationType, convertTo.ErrorMessage, convertTo.ServerVersion);
                    }
                    break;
            }
            return dto;
        }

        internal override CompatibilityCheckResponseV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<CompatibilityCheckResponseV1>(dto);
                default:
                    return BaseDtoExtension.ToType<CompatibilityCheckResponse>(dto);
            }
        }

        /// <summary>
        /// The shared values are passed through the constructors here. That is why
        /// SetCommonProperties below has nothing to copy.
        /// </summary>
        internal override CompatibilityCheckResponseV1 GetToDto(int version, CompatibilityCheckResponseV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new CompatibilityCheckResponseV1(fromDto.Success, fromDto.AuthenticationType, fromDto.ErrorMessage, fromDto.ServerVersion);
                default:
                    // Here the version 2 target keeps Features null. Only
                    // ConvertBetweenVersionLocal fills it in.
                    return new CompatibilityCheckResponse(fromDto.Success, fromDto.AuthenticationType, fromDto.ErrorMessage, fromDto.ServerVersion);
            }
        }

        /// <summary>
        /// This is left empty on purpose, because GetToDto has already copied every shared
        /// property.
        /// </summary>
        internal override void SetCommonProperties(CompatibilityCheckResponseV1 fromDto, CompatibilityCheckResponseV1 toDto)
        {
        }

        internal override void SetVersionSpecificProperties(int version, CompatibilityCheckResponseV1 fromDto, CompatibilityCheckResponseV1 toDto)
        {
        }
    }
}

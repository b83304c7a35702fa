using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// One parameter a list script asks for before it runs.
    /// </summary>
    [ConverterKey("scriptParameterDTO")]
    [Converter(typeof(ScriptParameterDTOConverter), 1)]
    [DeserializationProxy(typeof(ScriptParameterDTO))]
    public class ScriptParameterDTOV1 : BaseDto
    {
        public string ParameterId { get; set; }
        public ItemFieldTypeDTO Type { get; set; }
        public string ScreenLabel { get; set; }
        public PickerModel Picker { get; set; }

        /// <summary>
        /// The entered value: text, number, bool, date or a list of ids, by Type.
        /// </summary>
        public object Value { get; set; }
    }

    [ConverterKey("scriptParameterDTO")]
    public class ScriptParameterDTOV2 : ScriptParameterDTOV1
    {
        public bool IsRequired { get; set; }
    }

    [ConverterKey("scriptParameterDTO")]
    [DtoVersion(typeof(ScriptParameterDTO), 3)]
    public class ScriptParameterDTO : ScriptParameterDTOV2
    {
        public string Explanation { get; set; }
    }

    /// <summary>
    /// The parameters a script needs, sent before the script runs.
    /// </summary>
    [ConverterKey("scriptParameterResponse")]
    [Converter(typeof(ScriptParameterResponseConverter), 1)]
    [DeserializationProxy(typeof(ScriptParameterResponse))]
    public class ScriptParameterResponseV1 : BaseDto
    {
        public List<ScriptParameterDTO> Parameters { get; set; } = new List<ScriptParameterDTO>();
    }

    [ConverterKey("scriptParameterResponse")]
    [DtoVersion(typeof(ScriptParameterResponse), 2)]
    public class ScriptParameterResponse : ScriptParameterResponseV1
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A field of a type the app cannot edit: its value is shown as text, read-only.</summary>
    public class UnknownProperty : Property<string>
    {
        public UnknownProperty(ItemProperty property) : base(property)
        {
            ReadOnly = true;
        }

        public UnknownProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            ReadOnly = true;
        }

        public override string DisplayTypedValue { get; set; }
    }
}

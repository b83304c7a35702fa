/*
 * Holds a plain string for a text field, taken from a stored property or from a script parameter's
 * value as text.
 */
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A single- or multi-line text field.</summary>
    public class TextProperty : Property<string>
    {
        public TextProperty(ItemProperty property) : base(property)
        {
        }

        public TextProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            TypedValue = parameter?.Value?.ToString();
        }

        public string PlaceholderText => ReadOnly ? string.Empty : LocalizationResources.AppResources.Enter_answer;

        public override string DisplayTypedValue { get; set; }

        public override string TypedValue
        {
            get => base.TypedValue;
            set
            {
                // A value the base rejects is not stored; a change notification is raised instead,
                // so bound controls are told to read the kept value again.
                if (CanUpdateValue(value))
                    base.TypedValue = value;
                else
                    RaisePropertyChanged();
            }
        }
    }
}

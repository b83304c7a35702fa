using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>
    /// Base of the single- and multi-select fields: a script parameter brings its own picker, and
    /// both show their value (or the placeholder) alike.
    /// </summary>
    public abstract class SelectProperty : BasePickerProperty
    {
        protected SelectProperty(ItemProperty property) : base(property)
        {
        }

        protected SelectProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            PickerStore = parameter.Picker;
        }

        public string PlaceholderText => ReadOnly ? string.Empty : LocalizationResources.AppResources.Enter_answer;

        public Xamarin.Forms.Color TextColor => ReadOnly ? Xamarin.Forms.Color.Gray : Xamarin.Forms.Color.Black;

        public bool IsPlaceholderVisible => !IsHasValue;
    }
}

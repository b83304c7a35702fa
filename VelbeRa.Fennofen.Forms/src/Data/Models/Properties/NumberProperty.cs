/*
 * Holds a nullable double for a number field, built from an item's stored property or from a
 * script parameter, and turns whatever raw value arrives into a double or null.
 */
using System.Globalization;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A number field; text that is not a number reads as empty.</summary>
    public class NumberProperty : Property<double?>
    {
        public NumberProperty(ItemProperty property) : base(property)
        {
        }

        /// <summary>
        /// Script parameters carry their value as an object, so it goes through the same Parse as
        /// stored values; a null parameter gives an empty field.
        /// </summary>
        public NumberProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            TypedValue = Parse(parameter?.Value);
        }

        public string PlaceholderText => ReadOnly ? string.Empty : LocalizationResources.AppResources.Enter_answer;

        public override double? DisplayTypedValue { get; set; }

        /// <summary>
        /// Shown in the user's culture, while Parse reads text in the invariant culture.
        /// </summary>
        public override string DisplayValue => TypedValue?.ToString(CultureInfo.CurrentCulture);

        public override double? TypedValue
        {
            get => base.TypedValue;
            set
            {
                if (CanUpdateValue(value))
                    base.TypedValue = value;
                else
                    RaisePropertyChanged();
            }
        }

        protected override double? ParseDtoValue(ItemProperty itemProperty) => Parse(itemProperty.Value);

        /// <summary>
        /// Numeric boxes are widened to double; other values are read as invariant text with
        /// NumberStyles.Float, so "3.5" gives 3.5 but "3,5" or "abc" gives null rather than an
        /// error.
        /// </summary>
        private static double? Parse(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case double d:
                    return d;
                case int i:
                    return i;
                case long l:
                    return l;
                case decimal m:
                    return (double)m;
                default:
                    return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : (double?)null;
            }
        }
    }
}

/*
 * Nullable date field whose setter reduces Local and Utc values to a bare date with Unspecified
 * kind and accepts them only if CanUpdateValue allows. Display text uses DateFormat ("d" by
 * default) with the locale culture from TranslateManager. String DTO values are parsed with
 * DateTime.TryParse.
 */
using System;
using Prism.Mvvm;
using VelbeRa.Controls.Localization;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public sealed class DateProperty : Property<DateTime?>
    {
        /// <summary>
        /// Standard or custom DateTime format string used by DisplayValue; "d" is the short date
        /// pattern.
        /// </summary>
        public string DateFormat { get; set; } = "d";

        public DateProperty(ItemProperty property) : base(property)
        {
        }

        public DateProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            if (parameter?.Value is DateTime value)
            {
                TypedValue = value;
            }
        }

        public override TimeSpan Delay => TimeSpan.FromSeconds(0.2);

        /// <inheritdoc />
        public override string DisplayValue => TypedValue?.ToString(DateFormat, TranslateManager.GetLocaleCultureInfo());

        public override DateTime? DisplayTypedValue { get; set; }

        public override DateTime? TypedValue
        {
            get => base.TypedValue;
            set
            {
                if (value.HasValue)
                {
                    // Local or Utc values are rebuilt at midnight with Unspecified kind. Values
                    // that are already Unspecified keep their time of day.
                    if (value.Value.Kind != DateTimeKind.Unspecified)
                    {
                        value = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, 0, 0, 0,
                            DateTimeKind.Unspecified);
                    }
                }

                // When the update is refused, the base value is unchanged, but a change
                // notification is still raised so bindings re-read the old date.
                if (CanUpdateValue(value))
                {
                    base.TypedValue = value;
                }
                else
                {
                    RaisePropertyChanged();
                }
            }
        }

        public string AutomationId => "AutomationId_Field_" + Label;

        protected override DateTime? ParseDtoValue(ItemProperty itemProperty)
        {
            if (itemProperty.Value is string sValue)
            {
                // Unparseable text gives null rather than an error. Non-string values go to the
                // base parser.
                return DateTime.TryParse(sValue, out DateTime value) ? value : (DateTime?)null;
            }
            else
            {
                return base.ParseDtoValue(itemProperty);
            }
        }
    }
}

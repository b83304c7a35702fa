/*
 * Holds a field's time of day as a nullable TimeSpan and mirrors it into Value, which the time
 * control binds to. Stored and script values of several shapes are read by Parse.
 */
using System;
using System.Globalization;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A time-of-day field. Its cell binds the time control to Value, so Value holds the TimeSpan.</summary>
    public class TimeProperty : Property<TimeSpan?>
    {
        public TimeProperty(ItemProperty property) : base(property)
        {
            // Copies the parsed value into Value so the control starts on the stored time.
            Value = TypedValue;
        }

        public TimeProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            TypedValue = Parse(parameter?.Value);
        }

        /// <summary>
        /// HH is a DateTime pattern; TimeSpan formatting, as DisplayValue uses, takes hh and needs
        /// the colon escaped, so 9:05 shows as "09:05".
        /// </summary>
        public string TimeFormat { get; set; } = "HH:mm";

        public string PlaceholderText => ReadOnly ? string.Empty : LocalizationResources.AppResources.Enter_answer;

        public override TimeSpan? DisplayTypedValue { get; set; }

        public override TimeSpan Delay => TimeSpan.FromSeconds(0.2);

        public override string DisplayValue => TypedValue?.ToString(@"hh\:mm", CultureInfo.InvariantCulture);

        public override TimeSpan? TypedValue
        {
            get => base.TypedValue;
            set
            {
                if (CanUpdateValue(value))
                {
                    base.TypedValue = value;
                    Value = value;
                }
                else
                {
                    RaisePropertyChanged();
                }
            }
        }

        protected override TimeSpan? ParseDtoValue(ItemProperty itemProperty) => Parse(itemProperty.Value);

        /// <summary>
        /// Text is tried as a TimeSpan before a DateTime, so "14:30" gives 14:30 directly while
        /// "2:30 PM" only succeeds through DateTime, as 14:30; a TimeSpan text like "1.02:00" keeps
        /// its day part.
        /// </summary>
        private static TimeSpan? Parse(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case TimeSpan time:
                    return time;
                case DateTime dateTime:
                    return dateTime.TimeOfDay;
                default:
                    var text = value.ToString();
                    if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var parsed))
                        return parsed;
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.TimeOfDay : (TimeSpan?)null;
            }
        }
    }
}

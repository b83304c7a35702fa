/*
 * Formats a DateTime through ToLocalizedString using the binding parameter as the format, and
 * parses text back into a DateTime.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using VelbeRa.Controls.Extensions;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class DateTimeToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTimeValue)
            {
                // A null or non-string parameter becomes an empty format string.
                string format = parameter as string ?? string.Empty;
                return dateTimeValue.ToLocalizedString(format);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string dateTimeString))
            {
                return value;
            }

            // DateTime.Parse ignores the culture argument and throws FormatException on unparsable
            // text.
            return DateTime.Parse(dateTimeString);
        }
    }
}

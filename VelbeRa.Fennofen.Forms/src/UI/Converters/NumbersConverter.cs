/*
 * Converts numbers to culture-formatted text and parses edited text back into a double. Both comma
 * and period are accepted as the decimal separator.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class NumbersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else if (value is double valueAsDouble)
            {
                // Uses the binding culture, e.g. 1.5 shows as "1,5" when its decimal separator is
                // a comma.
                return valueAsDouble.ToString(culture.NumberFormat);
            }
            else if (value is float valueAsFloat)
            {
                return valueAsFloat.ToString(culture.NumberFormat);
            }
            // Other numeric types use ToString without the culture.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string input))
            {
                return value;
            }

            if (string.IsNullOrEmpty(input))
            {
                // Empty text clears the source by returning null.
                return null;
            }

            // Each separator is rewritten to the culture's decimal separator, e.g. in a "."
            // culture "1,5" becomes "1.5" and parses to 1.5. Group separators are rewritten too,
            // so "1,000.5" becomes "1.000.5".
            var decSeparator = culture.NumberFormat.NumberDecimalSeparator;
            if (decSeparator == ".")
            {
                input = input.Replace(",", decSeparator);
            }
            else if (decSeparator == ",")
            {
                input = input.Replace(".", decSeparator);
            }

            if (double.TryParse(input, NumberStyles.Any, culture, out var val))
            {
                return val;
            }

            // Unparsable text is returned as the original string.
            return value;
        }
    }
}

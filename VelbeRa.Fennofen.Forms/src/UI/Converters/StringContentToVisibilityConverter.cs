/*
 * Yields true only for a string with non-whitespace content, for binding visibility flags.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class StringContentToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                // Whitespace-only text counts as empty, e.g. "  " gives false.
                return !string.IsNullOrEmpty(str.Trim());
            }

            // Null and non-string values give false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the bool unchanged; no text is recovered.
            return value;
        }
    }
}

/*
 * Capitalises the first character of a string and lowercases the rest.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class StringFromUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string txt)
            {
                // Guards Substring and Remove, which would throw on an empty string.
                if(string.IsNullOrEmpty(txt)) { return string.Empty; }
                // Both case changes are invariant, e.g. "hELLO wORLD" becomes "Hello world".
                return $"{txt.Substring(0, 1).ToUpperInvariant()}{txt.ToLowerInvariant().Remove(0, 1)}";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

/*
 * Substitutes a fixed date for a null binding value so a non-nullable date control always receives
 * a DateTime.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class NullableDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value becomes 1 January 1900; ConvertBack returns that date as is, not
                // null.
                return new DateTime(1900, 1, 1);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

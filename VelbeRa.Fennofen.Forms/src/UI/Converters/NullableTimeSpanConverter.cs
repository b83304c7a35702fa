/*
 * Substitutes TimeSpan.Zero for a null binding value so a time control always receives a TimeSpan.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class NullableTimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // ConvertBack returns zero as is, so a null source becomes zero once written back.
                return TimeSpan.Zero;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

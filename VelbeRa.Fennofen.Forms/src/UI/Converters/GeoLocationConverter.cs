/*
 * Displays a GeoLocation through its ToString; other values and the reverse direction pass through
 * unchanged.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class GeoLocationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is GeoLocation location)
            {
                // The text depends entirely on GeoLocation.ToString.
                return location.ToString();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

/*
 * Unwraps an IProperty to its Value for display; other values and the reverse direction pass
 * through unchanged.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class PropertyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IProperty prop)
            {
                // Returns Value, not DisplayValue.
                return prop.Value;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    /// <summary>Negates a bool both ways; a non-bool counts as false and becomes true.</summary>
    public class InvertBoolenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}

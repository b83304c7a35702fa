using System;
using System.Globalization;
using Xamarin.Forms;

namespace Trace.Converter
{
    /// <summary>IsSelected to the colour of a toolbar marker's glyph or a colour swatch's border.</summary>
    public class IconColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool selected && selected ? Color.White : Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color color && color == Color.White;
        }
    }
}

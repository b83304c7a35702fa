using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    /// <summary>
    /// Uppercases bound text using the binding culture when one is given.
    /// </summary>
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string txt)
            {
                // A null culture falls back to invariant uppercasing.
                if (culture != null)
                {
                    return txt.ToUpper(culture);
                }
                return txt.ToUpperInvariant();
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The original casing cannot be recovered, so text is returned as uppercased.
            return value;
        }
    }
}

/*
 * Returns true when at least one bound value is true, provided all values are booleans and the
 * target can hold a bool. In reverse it can only spread false back to every source.
 */
using System;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class AnyTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The target must accept a bool, as bool or object do; otherwise false is returned.
            if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
            {
                return  false;
            }

            foreach (var val in values)
            {
                bool boolVal;
                // A non-bool value, including null, ends the scan with false before later values
                // are seen, e.g. [false, null, true] gives false.
                if (val is bool)
                {
                    boolVal = (bool)val;
                }
                else
                {
                    return false;
                }

                if (boolVal)
                {
                    return true;
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (!(value is bool boolValue) || targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            {
                return null;
            }

            // False means every source must be false; true gives null because it cannot say which
            // source was true.
            return !boolValue ? targetTypes.Select(t => (object)false).ToArray() : null;
        }
    }
}

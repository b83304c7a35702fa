/*
 * Chooses the search icon's style class list from an enabled flag. It returns one of two lists
 * created once per converter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class GlobalSearchIconStyleConverter : IValueConverter
    {
        private readonly IList<string> _primaryStyle = new List<string> { "text-white", "paragraph", "bg-none" };
        /// <summary>
        /// Identical to the primary list plus "is-dimmed".
        /// </summary>
        private readonly IList<string> _disabledStyle = new List<string> { "text-white", "paragraph", "bg-none", "is-dimmed" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isEnabled)
            {
                // Only an explicit false selects the dimmed style.
                if (isEnabled == false)
                {
                    return _disabledStyle;
                }
                return _primaryStyle;
            }

            // Non-bool values, including null, are treated as enabled.
            return _primaryStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

/*
 * Shows a date either as a relative time-ago string or as a localized date and time. A bool in the
 * second bound value makes that choice.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using VelbeRa.Controls.Extensions;
using VelbeRa.Fennofen.Core.Extensions;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class DateTimeToTimeAgoStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads values[0] and values[1] directly, so fewer than two bound values throws; wrong
            // types yield an empty string.
            if (values[0] is DateTime inputDate && values[1] is bool alwaysUseAgo)
            {
                if (alwaysUseAgo)
                {
                    return inputDate.TimeAgo();
                }

                // The "d" and "t" formats are joined with one space.
                var dateString = inputDate.ToLocalizedString("d");
                var timeString = inputDate.ToLocalizedString("t");
                return $"{dateString} {timeString}";
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

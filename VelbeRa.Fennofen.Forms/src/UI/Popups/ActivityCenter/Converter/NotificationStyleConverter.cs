/*
 * Maps a notification's clickable flag to a comma-separated list of style class names for its
 * card, one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Converter
{
    /// <summary>Style classes of a notification card: dimmed when it cannot be opened.</summary>
    public class NotificationStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives plain bg-white; false, null or a non-bool value also gets
            // is-dimmed.
            return value is bool clickable && clickable ? "bg-white" : "bg-white,is-dimmed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

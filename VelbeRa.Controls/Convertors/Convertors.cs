/*
 * Value converters for XAML bindings: scaling a colour's alpha, pulling the item out of list event
 * arguments, lower-casing, testing for null or empty, and flattening text to one line. The one-way
 * converters throw from ConvertBack, while the two string converters hand the value back
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VelbeRa.Controls.Convertors
{
    /// <summary>A colour with its alpha multiplied by the parameter (e.g. "0.5").</summary>
    public class ColorToAlphaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Color, null included, becomes Color.Default.
            if (!(value is Color color))
                return Color.Default;

            // The parameter is parsed with the invariant culture, so "0.5" works whatever the
            // device language. A missing or unparsable parameter returns the colour unchanged. For
            // example, alpha 0.8 with parameter "0.5" gives alpha 0.4.
            return double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var alpha)
                ? color.MultiplyAlpha(alpha)
                : color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The item an event is about (tapped, selected, appearing); other arguments pass through.</summary>
    public class EventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // TextChangedEventArgs yields the new text, so a command bound through
                // EventToCommandBehavior receives the typed string.
                case ItemTappedEventArgs tapped: return tapped.Item;
                case SelectedItemChangedEventArgs selected: return selected.SelectedItem;
                case ItemVisibilityEventArgs visibility: return visibility.Item;
                case TextChangedEventArgs text: return text.NewTextValue;
                default: return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class LowerCaseStringConverter : IValueConverter
    {
        /// <summary>
        /// Null stays null. The binding's culture sets the casing rules, and the current culture is
        /// used when none is given.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ToLower(culture ?? CultureInfo.CurrentCulture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>True when the value is set; the parameter "Invert" (any text) turns it round.</summary>
    public class NullValueToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty string counts as no value, but whitespace such as " " counts as set.
            var hasValue = value != null && !(value is string text && text.Length == 0);
            // Only a null parameter leaves the result as it is, so even a parameter of "False"
            // inverts.
            return parameter == null ? hasValue : !hasValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Text on one line: line breaks become spaces.</summary>
    public class OneLineStringConverter : IValueConverter
    {
        /// <summary>
        /// CRLF is replaced first so it becomes one space, not two; for example, "a\r\nb" gives "a
        /// b".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value?.ToString().Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }
}

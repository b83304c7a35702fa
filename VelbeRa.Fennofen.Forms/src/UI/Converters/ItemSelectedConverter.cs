using System;
using System.Globalization;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    /// <summary>
    /// This corrects a memory leak in SelectedItemsChangedEventArgs not being properly released when the view element is released. Other strong references 
    /// to all the items in the list prevent them from being release as well.
    /// See here for a more detailed explanation: https://github.com/xamarin/Xamarin.Forms/issues/2983
    /// </summary>
    public class ItemSelectedConverter : IValueConverter
    {
        /// <summary>
        /// Hands the selected item, not the event args, to the bound command so the args are not
        /// kept alive.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SelectedItemChangedEventArgs eventArgs)
            {
                // With a parameter, the item and parameter travel together as a tuple of item then
                // parameter.
                if (parameter != null)
                {
                    return new Tuple<object, object>(eventArgs.SelectedItem, parameter);
                }
                return eventArgs.SelectedItem;
            }

            // Any other input throws; the message wording names a different event args type than
            // the one checked.
            throw new ArgumentException($"Expected ItemTappedEventArgs as {value}.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps an ActionButtonType enum value to the list of style class names a button should use, and
 * maps such a list back to the enum. Each style is a single list instance created once per
 * converter and returned on every call. Reverse conversion compares the incoming list with
 * IsEqualTo. It only recognises Primary, Secondary and Dismissive.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Extensions;

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class ActionButtonTypeToStyleConverter : IValueConverter 
	 {
        /// <summary>
        /// Every style list after this one shares "tab-title", "tb-selector" and "border-radius-18"
        /// and differs only in its colour classes.
        /// </summary>
        private readonly IList<string> _primaryStyle = new List<string> { "tab-title", "bg-deepskyblue", "text-white", "tb-selector", "border-radius-18" };
        private readonly IList<string> _secondaryStyle = new List<string> { "tab-title", "text-deepskyblue", "bg-none", "tb-selector", "border-radius-18" };
        private readonly IList<string> _dismissiveStyle = new List<string> { "tab-title", "bg-none", "text-cadmium-red", "tb-selector", "border-radius-18" };
        /// <summary>
        /// The only list with "is-dimmed"; ConvertBack has no branch for it.
        /// </summary>
        private readonly IList<string> _disabledStyle = new List<string> { "tab-title", "bg-none", "text-nickel", "is-dimmed", "tb-selector", "border-radius-18" };
        /// <summary>
        /// Returned for anything unmapped, so a bound control gets no style classes rather than
        /// null.
        /// </summary>
        private readonly IList<string> _defaultStyle = new List<string> { };

        public  object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ActionButtonType enumValue)
            {
                switch (enumValue)
                {
                    case ActionButtonType.Primary:
                        return _primaryStyle;
                    case ActionButtonType.Secondary:
                        return _secondaryStyle;
                    case ActionButtonType.Dismissive:
                        return _dismissiveStyle;
                    case ActionButtonType.Disabled:
                        return _disabledStyle;
                    // Reached by enum values outside the four named members.
                    default:
                        return _defaultStyle;
                }
            }
            // Non-enum input, including null, also yields the empty style list.
            return _defaultStyle;
        }

        public  object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checks run in order and the first match wins, so two styles with equal lists would
            // resolve to the earlier one.
            if (value is IList<string> styles)
            {
                if (styles.IsEqualTo(_primaryStyle))
                {
                    return ActionButtonType.Primary;
                }
                if (styles.IsEqualTo(_secondaryStyle))
                {
                    return ActionButtonType.Secondary;
                }
                if (styles.IsEqualTo(_dismissiveStyle))
                {
                    return ActionButtonType.Dismissive;
                }
            }

            // Thrown for the disabled list, the empty default list, any unmatched list and
            // non-list values, so these cannot be written back.
            throw new Exception($"Value {value} is not supported");
        }
    }
}

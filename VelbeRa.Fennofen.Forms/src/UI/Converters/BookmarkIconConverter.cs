/*
 * Picks a single-character icon string for a Bookmark according to its ResourceType. It uses a
 * fixed character for each of eight members. Any other value falls to the default.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{
    public class BookmarkIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Bookmark bookmark)
            {
                switch (bookmark.ResourceType)
                {
                    case ResourceType.All:
                        return "\uF145";
                    case ResourceType.Instruction:
                        return "\uF008";
                    case ResourceType.ResourceFile:
                        return "\uF051";
                    case ResourceType.ResourceLink:
                        return "\uF142";
                    case ResourceType.Iframe:
                        return "\uF149";
                    case ResourceType.File:
                        return "\uF053";
                    case ResourceType.Meeting:
                        return "\uF03B";
                    case ResourceType.ModuleOrGroup:
                        return "\uF039";
                    default:
                        // The default branch returns the same character as Meeting.
                        return "\uF03B";
                }
            }

            // Non-Bookmark values, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the icon text unchanged; no bookmark is rebuilt from it.
            return value;
        }
    }
}

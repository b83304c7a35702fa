/*
 * Maps a notification type to a font glyph value for Xamarin.Forms bindings, so each notification
 * shows an icon that matches its kind; the reverse direction is not supported.
 */
using System;
using System.Globalization;
using VelbeRa.Fennofen.Forms.Common;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Converter
{
    public class NotificationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a NotificationType, including null, skips the switch and gets
            // the Alerts glyph at the end of the method.
            if (value is Enums.NotificationType type)
            {

                switch (type)
                {
                    case Enums.NotificationType.ItemDueDate:
                        return VelberaFontGlyphs.ItemDueDate;
                    case Enums.NotificationType.ItemCreated:
                        return VelberaFontGlyphs.ItemCreated;
                    case Enums.NotificationType.ItemOwnerChanged:
                        return VelberaFontGlyphs.ItemOwnerChanged;
                    case Enums.NotificationType.ItemChanged:
                        return VelberaFontGlyphs.ItemChanged;
                    case Enums.NotificationType.TimesheetDueDate:
                        return VelberaFontGlyphs.TimesheetDueDate;
                    case Enums.NotificationType.TimesheetRejected:
                        return VelberaFontGlyphs.TimesheetRejected;
                    case Enums.NotificationType.ItemStatusChanged:
                        return VelberaFontGlyphs.ItemStatusChanged;
                    case Enums.NotificationType.ItemCommentCreated:
                        return VelberaFontGlyphs.ItemCommentCreated;
                    case Enums.NotificationType.Alerts:
                        return VelberaFontGlyphs.Alerts;
                    case Enums.NotificationType.InProgress:
                        return VelberaFontGlyphs.InProgress;
                    // Download notifications reuse the generic FileText glyph.
                    case Enums.NotificationType.DownloadAttachment:
                        return VelberaFontGlyphs.FileText;
                    // Finished and Failed fall through to one shared glyph, so the icon alone does
                    // not tell them apart.
                    case Enums.NotificationType.Finished:
                    case Enums.NotificationType.Failed:
                        return VelberaFontGlyphs.FinishedAndFailed;
                    // Covers enum values not listed above, such as an integer cast to
                    // NotificationType, and shows them with the same Alerts glyph as unknown
                    // input.
                    default:
                        return VelberaFontGlyphs.Alerts;
                }
            }

            return VelberaFontGlyphs.Alerts;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no glyph-to-type mapping, so any value converted back yields null.
            return null;
        }
    }
}

using System;
using VelbeRa.Controls.Localization;

namespace VelbeRa.Controls.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date in the user's time zone, formatted with format ("d", "t", ...; empty means the
        /// general "g" pattern) in the user's locale.
        /// </summary>
        public static string ToLocalizedString(this DateTime dateTime, string format)
        {
            var userTime = TranslateManager.ToUserTime(dateTime);
            return userTime.ToString(string.IsNullOrEmpty(format) ? "g" : format, TranslateManager.GetLocaleCultureInfo());
        }
    }
}

using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace VelbeRa.Controls.Localization
{
    /// <summary>
    /// The app's string table: looks keys up in the ResourceManager it was initialised with, in the
    /// user's language, and keeps the user's locale (formatting) and time zone apart from it.
    /// </summary>
    public static class TranslateManager
    {
        private static ResourceManager _resourceManager;
        private static CultureInfo _languageCulture;
        private static CultureInfo _localeCulture;
        private static TimeZoneInfo _timeZone;

        /// <summary>
        /// Builds the ResourceManager of the string table: resourceId is the .resx base name
        /// (e.g. "LocalizationResources.AppResources") embedded in assembly.
        /// </summary>
        public static void InitializeTranslateManager(string resourceId, Assembly assembly)
        {
            _resourceManager = new ResourceManager(resourceId, assembly);
        }

        /// <summary>The culture strings are looked up in: the language set last, else the UI culture.</summary>
        public static CultureInfo LanguageCulture => _languageCulture ?? CultureInfo.CurrentUICulture;

        /// <summary>The time zone dates are shown in: the one set last, else the device's.</summary>
        public static TimeZoneInfo TimeZone => _timeZone ?? TimeZoneInfo.Local;

        /// <summary>
        /// The text of key in the current language; the key itself when the table lacks it or no
        /// table was given, so a screen never shows an empty caption.
        /// </summary>
        public static string Translate(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            string text = null;
            try
            {
                text = _resourceManager?.GetString(key, LanguageCulture);
            }
            catch (MissingManifestResourceException)
            {
            }

            return text ?? key;
        }

        /// <summary>The culture used to format dates and numbers: the locale set last, else the current culture.</summary>
        public static CultureInfo GetLocaleCultureInfo() => _localeCulture ?? CultureInfo.CurrentCulture;

        /// <summary>Sets the language of the strings ("de", "en-GB"); an empty or unknown code keeps the current one.</summary>
        public static void SetLanguage(string languageCode)
        {
            var culture = ToCulture(languageCode);
            if (culture == null)
                return;

            _languageCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>Sets the culture used for formatting; an empty or unknown code keeps the current one.</summary>
        public static void SetLocale(string localeCode)
        {
            var culture = ToCulture(localeCode);
            if (culture == null)
                return;

            _localeCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.CurrentCulture = culture;
        }

        /// <summary>Sets the time zone dates are shown in by its IANA id (or Windows id); an unknown id keeps the current one.</summary>
        public static void SetTimeZoneIanaId(string timeZoneIanaId)
        {
            if (string.IsNullOrWhiteSpace(timeZoneIanaId))
                return;

            try
            {
                _timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneIanaId);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }
        }

        /// <summary>Converts a time to the chosen time zone (UTC and local times are converted, unspecified ones kept).</summary>
        public static DateTime ToUserTime(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified)
                return dateTime;

            return TimeZoneInfo.ConvertTime(dateTime, TimeZone);
        }

        private static CultureInfo ToCulture(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return null;

            try
            {
                return CultureInfo.GetCultureInfo(code.Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}

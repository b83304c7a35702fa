/*
 * Checks the Translate and TranslateToUpper markup extensions against the test string resources.
 * Each looks a key up for the chosen language, TranslateToUpper also upper-cases the text, and a
 * key with no text comes back unchanged.
 */
using System.Globalization;
using VelbeRa.Controls.Localization;
using Xunit;

namespace Fennofen.Tests.Controls
{
    public class TranslateManagerTests
    {
        [Theory]
        [InlineData("de", "Greeting", false, "Hallo")]
        [InlineData("de", "Greeting", true, "HALLO")]
        [InlineData("de", "No_Such_Key", false, "No_Such_Key")]
        public void Translate_markup_gives_the_text_of_the_users_language_or_the_key(string language, string key, bool upper, string expected)
        {
            // Both UI cultures are saved here and restored in finally, since SetLanguage may
            // change them and later tests run in the same process.
            var uiCulture = CultureInfo.CurrentUICulture;
            var defaultUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                TranslateManager.InitializeTranslateManager("Fennofen.Tests.Controls.TestStrings", typeof(TranslateManagerTests).Assembly);
                TranslateManager.SetLanguage(language);

                var markup = upper ? new TranslateToUpperExtension { Text = key } : new TranslateExtension { Text = key };

                Assert.Equal(expected, markup.ProvideValue(null));
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentUICulture = defaultUiCulture;
            }
        }
    }
}

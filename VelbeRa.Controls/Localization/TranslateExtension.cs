using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Controls.Localization
{
    /// <summary>
    /// XAML <c>{localization:Translate Text=Key}</c> (or <c>{localization:Translate Key}</c>): the
    /// translated text of Key, passed through Converter when one is given.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public virtual string ProvideValue(IServiceProvider serviceProvider)
        {
            var text = TranslateManager.Translate(Text);
            if (Converter != null)
                text = Converter.Convert(text, typeof(string), ConverterParameter, TranslateManager.LanguageCulture) as string;

            return text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>XAML <c>{localization:TranslateToUpper Text=Key}</c>: the translated text in upper case.</summary>
    [ContentProperty(nameof(Text))]
    public class TranslateToUpperExtension : TranslateExtension
    {
        public override string ProvideValue(IServiceProvider serviceProvider)
        {
            return base.ProvideValue(serviceProvider)?.ToUpper(TranslateManager.LanguageCulture);
        }
    }
}

/*
 * Turns a plain string into a FormattedString by splitting it at every regex match of an http,
 * https or www address. Each address becomes an underlined, colored span that opens its URI on
 * tap, and the text between addresses becomes plain spans. Setting RawText rebuilds FormattedText
 * through the property-changed callback.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>A label showing RawText with every web address in it as a tappable link.</summary>
    public class HyperlinkLabel : Label
    {
        private static readonly Regex UrlPattern = new Regex(@"(https?://|www\.)[^\s<>""]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static readonly BindableProperty RawTextProperty = BindableProperty.Create(nameof(RawText), typeof(string), typeof(HyperlinkLabel),
            propertyChanged: (b, o, n) => ((HyperlinkLabel)b).FormattedText = BuildFormattedText((string)n));

        public string RawText
        {
            get => (string)GetValue(RawTextProperty);
            set => SetValue(RawTextProperty, value);
        }

        private static FormattedString BuildFormattedText(string text)
        {
            var formatted = new FormattedString();
            // Null or empty text gives an empty FormattedString, which clears any earlier spans.
            if (string.IsNullOrEmpty(text))
                return formatted;

            var position = 0;
            foreach (Match match in UrlPattern.Matches(text))
            {
                if (match.Index > position)
                    formatted.Spans.Add(new Span { Text = text.Substring(position, match.Index - position) });

                var address = match.Value.TrimEnd('.', ',', ';', ':', ')', '!', '?');
                var url = address.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + address : address;
                var link = new Span { Text = address, TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex("#0078D7") };
                link.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Device.OpenUri(new Uri(url))) });
                formatted.Spans.Add(link);
                position = match.Index + address.Length;
            }

            if (position < text.Length)
                formatted.Spans.Add(new Span { Text = text.Substring(position) });

            return formatted;
        }
    }
}

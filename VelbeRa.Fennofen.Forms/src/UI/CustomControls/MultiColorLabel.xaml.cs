/*
 * Shows a string with its first character in one color and the rest in another. Setting Text
 * rebuilds the label's formatted text from the two color properties as they are at that moment.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiColorLabel : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
            typeof(string),
            typeof(MultiColorLabel),
            string.Empty,
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                var label = b as MultiColorLabel;
                var text = n as string;
                // If the sender is not this control or the new value is null, the handler stops
                // and the previously shown text stays.
                if (label == null)
                    return;
                if (text == null)
                    return;

                var firstLetter = string.Empty;
                var otherletters = string.Empty;

                // For "Abc" the spans are "A" and "bc"; for "A" the second span is empty; for ""
                // both are empty.
                if (text.Length >= 1)
                    firstLetter = text.Substring(0, 1);
                if (text.Length > 1)
                    otherletters = text.Substring(1);

                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span() { ForegroundColor = label.FirstLetterColor, Text = firstLetter });
                formattedString.Spans.Add(new Span() { ForegroundColor = label.OtherLetterColor, Text = otherletters });

                label.ContentText.FormattedText = formattedString;
            });
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// These colors are not bindable and are read only when Text changes, so set them before
        /// Text.
        /// </summary>
        public Color FirstLetterColor { get; set; } = Color.Default;
        public Color OtherLetterColor { get; set; } = Color.Default;
        public MultiColorLabel()
        {
            InitializeComponent();
        }
    }
}

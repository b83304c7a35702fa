/*
 * Collapses the view to zero height while its bindable Text is null, empty or whitespace, and goes
 * back to automatic sizing once Text holds visible characters.
 */
using VelbeRa.Controls;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    public partial class FieldDescription : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(FieldLabel), string.Empty, BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) =>
                {
                    var control = (FieldDescription)bindable;
                    control?.ChangeHeightRequestBasedOnTextValue((string)newValue);
                });

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FieldDescription()
        {
            InitializeComponent();
            // Needed because the change callback runs only when Text actually changes, so the
            // default empty text would otherwise leave the view at its natural height.
            ChangeHeightRequestBasedOnTextValue(Text);
        }

        private void ChangeHeightRequestBasedOnTextValue(string textValue)
        {
            // A value of -1 clears the explicit height request so layout measures the content; for
            // example, " " gives 0 and "Hint" gives -1.
            HeightRequest = string.IsNullOrWhiteSpace(textValue) ? 0 : -1;
        }
    }
}

/*
 * A content view with a bindable label text and a bindable required-indication flag for its XAML
 * markup to use; the code itself only loads that markup.
 */
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    public partial class FieldLabel : ContentView
    {
        /// <summary>
        /// Defaults to TwoWay binding, so a binding on LabelText also writes changes made by the
        /// control back to the source unless the binding sets another mode.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText),
            typeof(string),
            typeof(FieldLabel),
            string.Empty,
            BindingMode.TwoWay);

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        /// <summary>
        /// Defaults to false, so the indication stays off unless it is set or bound.
        /// </summary>
        public static readonly BindableProperty ShowRequiredIndicationProperty = BindableProperty.Create(
            nameof(ShowRequiredIndication),
            typeof(bool),
            typeof(FieldLabel),
            false);

        public bool ShowRequiredIndication
        {
            get => (bool)GetValue(ShowRequiredIndicationProperty);
            set => SetValue(ShowRequiredIndicationProperty, value);
        }

        public FieldLabel()
        {
            InitializeComponent();
        }
    }
}

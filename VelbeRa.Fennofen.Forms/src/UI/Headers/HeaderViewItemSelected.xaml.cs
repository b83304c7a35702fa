/*
 * A header view that adds a bindable SelectionIcon string to BaseHeaderView, with its layout
 * compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Headers
{
    /// <summary>
    /// Header View with also a selection icon
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderViewItemSelected : BaseHeaderView
    {
        /// <summary>
        /// Bindings resolve this property by the name "SelectionIcon". With OneWay mode, source
        /// changes reach the view but are not written back.
        /// </summary>
        public static readonly BindableProperty SelectionIconProperty =
            BindableProperty.Create(propertyName: "SelectionIcon",
                returnType: typeof(string),
                declaringType: typeof(HeaderViewItemSelected),
                defaultBindingMode: BindingMode.OneWay);

        public string SelectionIcon
        {
            get => (string) GetValue(SelectionIconProperty);
            set => SetValue(SelectionIconProperty, value);
        }

        public HeaderViewItemSelected()
        {
            // Builds the children declared in the XAML; without this call the header renders
            // empty.
            InitializeComponent();
        }
    }
}

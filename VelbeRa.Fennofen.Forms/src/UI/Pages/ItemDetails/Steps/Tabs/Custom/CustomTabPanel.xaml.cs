/*
 * Tab panel extending FieldsList, with its layout defined in XAML compiled at build time.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTabPanel : FieldsList
    {
        public CustomTabPanel()
        {
            // Builds the XAML-declared child elements; without this call the panel shows nothing.
            InitializeComponent();
        }
    }
}

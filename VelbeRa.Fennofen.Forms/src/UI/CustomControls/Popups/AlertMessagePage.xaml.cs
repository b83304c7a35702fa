using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    /// <summary>
    /// XAML-based Alert View for the popup mechanism
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertMessagePage : BaseDialogPopup
    {
        public AlertMessagePage()
        {
            InitializeComponent();
        }

        // Should popup be closed if user click is in background area? 
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on background taps, so it closes only through
            // one of the footer action buttons.
            return false;
        }
    }
}

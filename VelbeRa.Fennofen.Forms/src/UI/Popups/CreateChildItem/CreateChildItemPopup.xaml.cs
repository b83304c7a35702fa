/*
 * Popup derived from BaseDialogPopup whose layout is defined in build-compiled XAML and adds no
 * logic of its own.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateChildItemPopup : BaseDialogPopup
    {
        public CreateChildItemPopup()
        {
            // Builds the XAML-declared elements; any named element is null until this call has
            // run.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a BasePopup whose XAML layout is compiled at build time.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.ListHeaderPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListHeaderPopup : BasePopup
    {
        public ListHeaderPopup()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}

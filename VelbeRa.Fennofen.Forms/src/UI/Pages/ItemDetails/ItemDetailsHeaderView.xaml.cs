/*
 * A Xamarin.Forms content view whose layout is declared in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsHeaderView : ContentView
    {
        public ItemDetailsHeaderView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

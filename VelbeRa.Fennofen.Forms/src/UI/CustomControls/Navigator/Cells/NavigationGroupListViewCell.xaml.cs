/*
 * Code-behind for a Xamarin.Forms list cell whose content is declared in build-compiled XAML.
 */
using VelbeRa.Fennofen.Forms.UI.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationGroupListViewCell : ViewCell
    {
        public NavigationGroupListViewCell()
        {
            // Creates the content declared in the paired XAML, so it must run before the cell is
            // used.
            InitializeComponent();
        }
    }
}

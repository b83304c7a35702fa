/*
 * A Xamarin.Forms content view whose layout comes from its companion XAML markup.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP
{
    public partial class NavigationGroupListView : ContentView
    {
        public NavigationGroupListView()
        {
            // Builds the XAML-declared child elements; without this call the view stays empty.
            InitializeComponent();
        }
    }
}

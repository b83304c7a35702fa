/*
 * Code-behind for a XAML-defined content view, excluded from PropertyChanged's automatic
 * change-notification weaving.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Maps
{
    using PropertyChanged;
    using Xamarin.Forms;
    using Xamarin.Forms.GoogleMaps;

    [DoNotNotify]
    public partial class MapView : ContentView
    {
        public MapView()
        {
            // Builds the elements declared in the paired XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}

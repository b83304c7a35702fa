// ReSharper disable once RedundantUsingDirective
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapGeoPickerPopUp
    {
        public MapGeoPickerPopUp()
        {
            // Builds the controls declared in the paired XAML; any named elements stay null until
            // this call runs.
            InitializeComponent();
        }
    }
}

/*
 * A map popup request passes the bound MapProperty to its event aggregator for navigation to
 * MapViewModel. Nothing happens when the binding context is not a MapProperty.
 */
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Maps;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPropertyViewCell : FennofenBaseCell
    {
        public MapPropertyViewCell()
        {
            InitializeComponent();
        }

        void OnMapPopupRequested(object sender, System.EventArgs e)
        {
            if (BindingContext is MapProperty mapProperty)
            {
                var eventAggregator = mapProperty.EventAggregator;
                // A property without an aggregator has no way to navigate, so the request is
                // dropped without error.
                if (eventAggregator == null)
                {
                    return;
                }
                eventAggregator.NavigateTo<MapViewModel>(mapProperty, false);
            }
        }
    }
}

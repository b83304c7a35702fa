/*
 * Sizes the map to the space the popup's content leaves free and pads it by the iOS safe area,
 * while on UWP it shows a focus button that takes focus again on each resize while the popup is
 * visible.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Maps;

public partial class MapPopupView : BasePopup
{
    public MapPopupView()
    {
        this.InitializeComponent();

        this.SizeChanged += (sender, args) =>
        {
            this.mapView.WidthRequest = this.Content.Width;
            // The map gets whatever height the content leaves: an 800-high popup with 200-high
            // content gives the map 600.
            this.mapView.HeightRequest = this.Height - this.Content.Height;
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.mapView.Padding = this.On<iOS>().SafeAreaInsets();
            }
        }; 
    }

    protected override void OnAppearing()
    {
        if (Device.RuntimePlatform == Device.UWP)
        {
            this.FocusButton.IsVisible = true;
            this.SizeChanged += MapPopup_SizeChanged;
        }
        
        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        if (Device.RuntimePlatform == Device.UWP)
        {
            // Unsubscribing here balances the subscription made in OnAppearing, so repeated
            // appearances don't stack handlers.
            this.SizeChanged -= MapPopup_SizeChanged;
        }
        
        base.OnDisappearing();
    }

    private void MapPopup_SizeChanged(object sender, System.EventArgs e)
    {
        this.FocusButton.Focus();
    }
}

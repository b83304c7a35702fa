/*
 * Shows a map with compass, my-location and zoom controls, and passes its OK and cancel button
 * clicks on to subscribers through the OkClicked and CacnelClicked events. The control watches its
 * own property changes and calls MoveToPoint each time it becomes visible.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;


namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapGeoPickerControl : ContentView
    {
        public event EventHandler<EventArgs> OkClicked;
        public event EventHandler<EventArgs> CacnelClicked;
        
        public MapGeoPickerControl()
        {
            InitializeComponent();

            this.PropertyChanged += MapGeoPickerControl_PropertyChanged; ;

            map.UiSettings.CompassEnabled = true;
            map.UiSettings.MyLocationButtonEnabled = true;
            map.UiSettings.ZoomControlsEnabled = true;
        }

        private void MapGeoPickerControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both checks are needed: PropertyChanged fires for every property, and IsVisible also
            // changes when the control is hidden.
            if (e.PropertyName == "IsVisible" && this.IsVisible == true)
            {
                MoveToPoint();
            }
        }
        
        private void Map_CameraChanged(object sender, Xamarin.Forms.GoogleMaps.CameraChangedEventArgs e)
        {
           
        }

        private void Button_OkClicked(object sender, EventArgs e)
        {
            // Subscribers receive the button as sender, not this control. With no subscribers, the
            // null-conditional call does nothing.
            OkClicked?.Invoke(sender, e);
        }
        private void Button_CancelClicked(object sender, EventArgs e)
        {
            CacnelClicked?.Invoke(sender, e);
        }
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {

        }

        public Task MoveToPoint()
        {
            try
            {
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // The plain throw rethrows after logging and keeps the original stack trace.
                System.Console.WriteLine(ex);
                throw;
            }
        }
    }
}

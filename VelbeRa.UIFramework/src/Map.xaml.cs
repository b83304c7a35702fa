/*
 * XAML-compiled view that re-raises its tap handler's call as MapPopupRequested, leaving the popup
 * to subscribers.
 */
using System;

using Xamarin.Forms;

using VelbeRa.Controls;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Map : ContentView
    {
        public event EventHandler MapPopupRequested;

        public Map()
        {
            InitializeComponent();
        }

        void OnMapButtonTapped(object sender, EventArgs e)
        {
            // Sender and args pass through unchanged, and with no subscriber the tap does nothing.
            MapPopupRequested?.Invoke(sender, e);
        }
    }
}

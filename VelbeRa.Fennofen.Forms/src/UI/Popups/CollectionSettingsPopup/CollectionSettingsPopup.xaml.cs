/*
 * A popup page yielding a CollectionSettingsResult, whose close never clears the result. On UWP
 * only, it shows a focus button and refocuses it on every resize, subscribing to SizeChanged on
 * appearing and unsubscribing on disappearing.
 */
using System;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionSettingsPopup : BasePopup<CollectionSettingsResult>
    {
        public CollectionSettingsPopup() {
            InitializeComponent();
        }

        public override bool OnClosePopup(bool setNullResult = true)
        {
            // Always passes false, ignoring setNullResult, so any result already set survives the
            // close.
            return base.OnClosePopup(false);
        }

        protected override void OnAppearing() {
            if (Device.RuntimePlatform == Device.UWP) {
                FocusButton.IsVisible = true;
                // Paired with the removal in OnDisappearing, so repeated appearances don't stack
                // handlers.
                SizeChanged += CollectionSettingsPopup_SizeChanged;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                SizeChanged -= CollectionSettingsPopup_SizeChanged;
            }
            base.OnDisappearing();
        }

        private void CollectionSettingsPopup_SizeChanged(object sender, EventArgs e)
        {
            // Every size change pulls focus back to this button.
            FocusButton.Focus();
        }
    }
}

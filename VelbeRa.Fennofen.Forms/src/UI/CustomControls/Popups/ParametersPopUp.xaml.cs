/*
 * Popup whose result type is a list of IProperty. On UWP only, it shows FocusButton and gives it
 * focus whenever the popup's size changes, attaching that handler on appearing and detaching it on
 * disappearing.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParametersPopUp  : BasePopup<List<IProperty>>
    {
        public ParametersPopUp()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Default Focus to Button does not work on UWP
            if (Device.RuntimePlatform == "UWP")
            {
                FocusButton.IsVisible = true;
                SizeChanged += ParametersPopup_SizeChanged;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                // Matches the subscription in OnAppearing, so repeated appearances don't stack
                // duplicate handlers.
                SizeChanged -= ParametersPopup_SizeChanged;
            }

            base.OnDisappearing();
        }

        // Default Focus to Button does not work on UWP
        private void ParametersPopup_SizeChanged(object sender, EventArgs e)
        {
            // Runs on every resize, so focus returns to the button each time.
            FocusButton.Focus();
        }
    }
}

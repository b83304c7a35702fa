/*
 * On UWP only, shows a focus button and refocuses it on each size change while the popup is
 * visible, and sizes the web view once to the first allocated size.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemRelationPopup : BasePopup
	{
        public ItemRelationPopup ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                FocusButton.IsVisible = true;
                // This is paired with the removal in OnDisappearing, so repeated showings never
                // attach the handler twice.
                SizeChanged += ItemRelationPopup_SizeChanged;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                SizeChanged -= ItemRelationPopup_SizeChanged;
            }
            base.OnDisappearing();
        }


        void ItemRelationPopup_SizeChanged(object sender, EventArgs e)
        {
            FocusButton.Focus();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // -1 means no size was requested yet, so the web view takes the first allocation, e.g.
            // 400x600, and later allocations leave it unchanged.
            if (HybridWebView.HeightRequest == -1)
            {
                HybridWebView.HeightRequest = height;
                HybridWebView.WidthRequest = width;
            }
        }
    }
}

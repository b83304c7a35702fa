/*
 * Shows an Attachment popup that, only on UWP, reveals a focus button and moves keyboard focus to
 * it each time the popup's size changes.
 */
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    public partial class AttachmentPopUp : BasePopup<Attachment>
    {
        public AttachmentPopUp()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                FocusButton.IsVisible = true;
                // Paired with the removal in OnDisappearing, so each appearance adds exactly one
                // handler.
                SizeChanged += AttachmentPopup_SizeChanged;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                // Without this, reopening the popup would stack duplicate handlers.
                SizeChanged -= AttachmentPopup_SizeChanged;
            }

            base.OnDisappearing();
        }

        private void AttachmentPopup_SizeChanged(object sender, System.EventArgs e)
        {
            FocusButton.Focus();
        }
    }
}

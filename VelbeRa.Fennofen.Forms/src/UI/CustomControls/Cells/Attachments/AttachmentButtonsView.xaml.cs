/*
 * Forwards taps on the attachment buttons to the inherited Model's photo capture and photo
 * selection operations, and ignores taps while that model is locked.
 */
using System;
using VelbeRa.Controls.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentButtonsView : AttachmentElementView
    {
        public AttachmentButtonsView()
        {
            // Loads the compiled XAML, which is where the two click handlers below are attached.
            InitializeComponent();
        }

        private async void CreateImage_OnClicked(object sender, EventArgs e)
        {
            // A locked model drops the tap silently, with no feedback to the user.
            if (Model.IsLocked)
            {
                return;
            }

            await Model.TakePhotoCommandInternal();
        }
        
        private async void SelectFiles_OnClicked(object sender, EventArgs e)
        {
            // The same lock check as for photo capture.
            if (Model.IsLocked)
            {
                return;
            }

            await Model.SelectPhotosCommandInternal(false);
        }
    }
}

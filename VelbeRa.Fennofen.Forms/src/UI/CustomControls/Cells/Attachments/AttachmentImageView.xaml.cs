/*
 * Shows an attachment image with a busy indicator, which the image's finish handler hides on the
 * main thread after a short pause before decreasing the model's counter.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentImageView : AttachmentElementView
    {
        public bool IsBusy { set; get; }

        public AttachmentImageView()
        {
            InitializeComponent();
            // Set true at construction and cleared only by the finish handler.
            IsBusy = true; 
        }

        private async void CachedImage_Finish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (ImageActivityIndicator != null)
                {
                    await Task.Delay(200);
                    ImageActivityIndicator.IsVisible = false;
                    IsBusy = false;
                    // Reached only when the indicator exists; skipped when Model is null.
                    Model?.DecreaseCounter();
                }
            });
        }
    }
}

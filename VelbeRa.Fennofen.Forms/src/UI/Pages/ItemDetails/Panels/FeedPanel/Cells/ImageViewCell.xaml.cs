using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewCell : ViewCell {
        public ImageViewCell () {
            this.InitializeComponent ();
        }

        protected override void OnBindingContextChanged() {
            CachedImage.Source = null;
            if (!(this.BindingContext is ImageAttachment img)) {
                base.OnBindingContextChanged();
                return;
            }
            
            CachedImage.Source = img.ThumbnailPath;

            base.OnBindingContextChanged();
        }
    }
}

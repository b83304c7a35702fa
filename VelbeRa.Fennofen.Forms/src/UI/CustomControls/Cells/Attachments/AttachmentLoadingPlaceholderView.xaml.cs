/*
 * A compiled-XAML attachment element view whose Unsubscribe method hands teardown to its
 * AttachmentLoading member.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentLoadingPlaceholderView : AttachmentElementView
    {
        public AttachmentLoadingPlaceholderView()
        {
            // Builds the markup-defined content, so named elements from the XAML are set only
            // after this call.
            InitializeComponent();
        }

        public void Unsubscribe()
        {
            AttachmentLoading.Destroy();
        }
    }
}

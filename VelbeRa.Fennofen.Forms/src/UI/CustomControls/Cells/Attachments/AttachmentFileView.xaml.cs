/*
 * Declares an attachment view derived from AttachmentElementView whose layout comes from compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentFileView : AttachmentElementView
    {
        public AttachmentFileView()
        {
            // Builds the child elements from the XAML; without this call the view has no content.
            InitializeComponent();
        }
    }
}

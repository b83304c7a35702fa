/*
 * Code-behind whose constructor only builds the view from its XAML markup.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    public partial class VideoAttachmentView
    {
        public VideoAttachmentView()
        {
            InitializeComponent();
        }
    }
}

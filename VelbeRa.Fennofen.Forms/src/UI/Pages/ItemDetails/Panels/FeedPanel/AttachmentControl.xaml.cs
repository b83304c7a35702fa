/*
 * Builds the XAML-defined attachment view, then switches the DebugRainbows overlay on or off from
 * an app-wide flag.
 */
using VelbeRa.Fennofen.Forms.Common;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentControl
    {
        public AttachmentControl()
        {
            InitializeComponent();
            // The flag is read once here, so later changes leave controls that already exist
            // unchanged.
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
        }
    }
}

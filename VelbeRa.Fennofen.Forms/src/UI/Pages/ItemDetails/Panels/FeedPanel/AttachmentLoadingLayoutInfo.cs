/*
 * Supplies ILoadingLayout settings whose defaults start opacity at 0.9 and end it at 0.3, over an
 * animation duration of 2000.
 */
using VelbeRa.Controls.Layouts.AnimatedStackLayout;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    public class AttachmentLoadingLayoutInfo : ILoadingLayout
    {
        public float StartOpacity { get; set; } = 0.9f;
        public float EndOpacity { get; set; } = 0.3f;
        public long AnimationDuration { get; set; } = 2000;
    }
}

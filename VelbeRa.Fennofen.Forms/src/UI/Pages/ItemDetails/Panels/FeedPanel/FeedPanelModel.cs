/*
 * Holds a ListDTO together with a flag marking the item read-only.
 */
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    public class FeedPanelModel
    {
        public ListDTO List { get; set; }

        public bool IsItemReadOnly { get; set; }
    }
}

/*
 * Carries a tab, its parent item, the tab item and the list, used to open a table view.
 */
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class TableNavigationRequest
    {
        public TabModel TabModel { get; set; }
        public Item ParentItem { get; set; }
        
        public TabItem TabItem { get; set; }
        
        public ListDTO List { get; set; }
    }
}

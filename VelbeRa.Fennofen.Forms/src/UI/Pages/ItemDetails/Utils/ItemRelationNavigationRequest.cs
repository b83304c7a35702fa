/*
 * Carries what a page needs to open an item relation: the tab, item and field ids, item count, tab
 * item and relation property.
 */
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class ItemRelationNavigationRequest
    {
        public TabModel TabModel { set; get; }
        public int ItemId { set; get; }
        public int FieldId { set; get; }

        public int ItemCount { set; get; }

        public TabItem TabItem
        { set; get; }
        
        public ItemRelationProperty Property
        { set; get; }
    }
}

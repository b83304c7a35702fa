using System.Collections.Generic;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Web
{
    /* ~~~ SERVER TO CLIENT ~~~ */

    /// <summary>
    /// Used for sending the models to the JS listpage.
    /// </summary>
    public class ListPageViewModelDTO
    {
        /// <summary>
        /// Visible items in the list.
        /// </summary>
        public List<ListItemViewModel> Items { get; set; }

        /// <summary>
        /// Device is in tablet mode or not
        /// </summary>
        public bool IsTabletMode { get; set; }
    }

    /* ~~~ CLIENT TO SERVER ~~~ */
    
    /// <summary>
    /// Class for letting the app know a item has been tapped.
    /// </summary>
    public class ItemTappedData
    {
        /// <summary>
        /// Id of the item that has been tapped.
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Class for letting the app know we want to search certain items.
    /// </summary>
    public class SearchItems
    {
        /// <summary>
        /// Filter value
        /// </summary>
        public string Filter { get; set; }
    }

    /// <summary>
    /// Request to load more items.
    /// </summary>
    internal class LoadMore
    {
    }
}

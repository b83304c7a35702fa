namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Web
{
    /// <summary>
    /// Holds only whether the list can load more items.
    /// </summary>
    public class FilterClass
    {
        /// <summary>
        /// If this class can load more items for the list.
        /// </summary>
        public bool CanLoadMore { get; set; }
    }
}

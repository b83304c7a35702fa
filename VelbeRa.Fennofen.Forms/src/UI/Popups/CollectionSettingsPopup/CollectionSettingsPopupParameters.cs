namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    using VelbeRa.Fennofen.Core.Models;

    /// <summary>
    /// The collection settings openings parameters class.
    /// </summary>
    public class CollectionSettingsPopupParameters
    {
        /// <summary>
        /// Gets or sets the list id.
        /// </summary>
        /// <value>
        /// The list id.
        /// </value>
        public string ListId { get; set; }

        /// <summary>
        /// Gets or sets the filter model.
        /// </summary>
        /// <value>
        /// The filter model.
        /// </value>
        public FilterModel FilterModel { get; set; }

        /// <summary>
        /// Gets or sets the refined sort model.
        /// </summary>
        /// <value>
        /// The refined sort model.
        /// </value>
        public SortModel RefinedSortModel { get; set; }

        /// <summary>
        /// Gets or sets the original sort model.
        /// </summary>
        /// <value>
        /// The original sort model.
        /// </value>
        public SortModel OriginalSortModel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [should show sorting].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [should show sorting]; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldShowSorting { get; set; }
    }
}

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    using VelbeRa.Fennofen.Core.Models;
    using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials.SortView;
    using System.Collections.Generic;

    /// <summary>
    /// The collection settings result class.
    /// </summary>
    public class CollectionSettingsResult
    {
        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the filter command type.
        /// </summary>
        public FilterCommandType FilterCommandType { get; set; }

        /// <summary>
        /// Gets or sets the sort field identifier.
        /// </summary>
        public string SortFieldId { get; set; }

        /// <summary>
        /// Gets or sets the list of property descriptor.
        /// </summary>
        public IEnumerable<IProperty> FilterProperties { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the settings should be reset.
        /// </summary>
        public bool ShouldResetSettings { get; set; }
    }
}

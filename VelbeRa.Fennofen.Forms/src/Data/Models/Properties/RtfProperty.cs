using Prism.Events;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>
    /// A rich-text field. The app does not edit the text itself: the cell opens the server's HTML
    /// rendering of the field (RtfWebViewModel).
    /// </summary>
    public class RtfProperty : Property<string>
    {
        public RtfProperty(ItemProperty property, IEventAggregator eventAggregator) : base(property)
        {
            EventAggregator = eventAggregator;
        }

        public IEventAggregator EventAggregator { get; }

        public bool IsReadOnly => ReadOnly;

        public override string DisplayTypedValue { get; set; }

        public override string AutomationId => "AutomationId_RtfField_" + Label;

        /// <summary>Called when the tab showing the field is left.</summary>
        public void OnDisapearing() => OnDisappearing();
    }
}

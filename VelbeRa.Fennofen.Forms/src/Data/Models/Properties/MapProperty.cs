/*
 * Map field that starts selected and keeps an event aggregator plus a list of LocationProperty
 * entries, which starts empty. Its typed and display values are plain auto-properties with no
 * notification logic.
 */
using System.Collections.Generic;

using Prism.Events;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public class MapProperty : Property<string>
    {
        public IEventAggregator EventAggregator { get; set; }
        public List<LocationProperty> LocationProperties { get; set; } = new List<LocationProperty>();

        public MapProperty(ItemProperty itemProperty, IEventAggregator eventAggregator) : base(itemProperty)
        {
            IsSelected = true;
            EventAggregator = eventAggregator;
        }

        public override string TypedValue { get; set; }
        public override string DisplayTypedValue { get; set; }
        public string AutomationId => "AutomationId_MapField_" + Label;
    }
}

using System.Collections.Generic;
using VelbeRa.Controls.FlowListView;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Scripting;
using Item = VelbeRa.Fennofen.Core.Models.Item;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class ListItem : BaseViewModel, IAutomationItem, IFlowLoadingModel
    {
        private IList<IProperty> _properties;
        private string _title;
        private string _listName;

        public ListItem()
        {
            // Starts with an empty list so that PropertyListHeight never reads null unless null is
            // assigned.
            Properties = new List<IProperty>();
        }

        /// <summary>
        /// Reference the scripting item, but note that this might be _nothing_ if this list is 
        /// non-scripting.
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// The Id in fennofen used to identify the item.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The collection of properties that are presented on the row display for this item.
        /// </summary>
        public IList<IProperty> Properties
        {
            get => _properties;
            set => SetProperty(ref _properties, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ListName
        {
            get => _listName;
            set => SetProperty(ref _listName, value);
        }

        /// <summary>
        /// Each property row counts as 48 units, so three properties give 144.
        /// </summary>
        public int PropertyListHeight => Properties.Count * 48;
        /// <summary>
        /// A null ListName yields the prefix alone.
        /// </summary>
        public string AutomationId => "AutomationId_ListItem_" + ListName;
    }
}

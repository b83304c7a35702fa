/*
 * Holds the header state passed between an item page and the header popup. HeaderPopupViewModel
 * reads it from the navigation parameters and copies its values into bindable properties. It
 * writes PanelPosition, IsItemLocked and Status back into the same object and returns it when
 * navigating away.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.HeaderPopup
{
    public class HeaderPopupModel
    {
        public string ItemTitle { get; set; }
        public SingleSelectProperty Status { get; set; }
        public bool IsItemLocked { get; set; }
        public ICollection<ActionButton> ToolBarActionButtons { get; set; }
        public int PanelPosition { get; set; }
        public Item CurrentItem { get; set; }
        public IEnumerable<StateTransition> StateTransitions { get; set; }
        public int RequestedItemStatusId { get; set; }
        public bool IsFeedPanelAvailable { get; set; }
    }
}

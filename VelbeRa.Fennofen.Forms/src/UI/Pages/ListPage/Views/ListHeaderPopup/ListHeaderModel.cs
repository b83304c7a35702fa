/*
 * Holds the data for a list header popup: the list entity, the current panel position and its
 * toolbar action buttons.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.ListHeaderPopup
{
    public class ListHeaderModel
    {
        public ListEntity List { get; set; }
        public int CurrentPanelPosition { get; set; }
        public ICollection<ActionButton> ToolBarActionButtons { get; set; }
    }
}

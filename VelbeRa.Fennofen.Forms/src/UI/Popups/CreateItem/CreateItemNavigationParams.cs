/*
 * Bundles a selected list and a selected smart list as one settable parameter object.
 */
using VelbeRa.Fennofen.Core.Entities;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CreateItem
{
    public class CreateItemNavigationParams
    {
        public ListEntity SelectedList { get; set; }
        public ListEntity SelectedSmartList { get; set; }
    }
}

/*
 * Marker item that the widget recognizes by type to page in more entries.
 */
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class LoadMoreTile : GridItem
    {
        public override string AutomationId => "AutomationId_LoadMoreTile";
    }
}

/*
 * Code-behind for a popup typed on ContextMenuItem, whose constructor only loads its XAML-defined
 * layout.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ContextMenu
{
    public partial class ContextMenuPopup : BasePopup<ContextMenuItem>
    {
        public ContextMenuPopup()
        {
            InitializeComponent();
        }
    }
}

/*
 * Removes every MessagePopupPage from the popup stack one at a time, without animation, and leaves
 * other popups in place.
 */
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Forms.UI.Popups.Messaging;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public static class PopupNavigationUtils
    {
        public static async Task PopAllMessagePopupsFromStack()
        {
            // ToArray takes a snapshot, so removing pages does not change the sequence while it is
            // being walked.
            var allMessagePopups = PopupNavigation.Instance.PopupStack
                .Where(popup => popup is MessagePopupPage)
                .ToArray();

            for (int i = 0; i < allMessagePopups.Length; i++)
            {
                await PopupNavigation.Instance.RemovePageAsync(allMessagePopups[i], false);
            }
        }
    }
}

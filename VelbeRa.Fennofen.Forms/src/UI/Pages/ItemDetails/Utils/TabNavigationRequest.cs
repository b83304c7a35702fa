/*
 * Carries the tab to open and whether its action buttons show.
 */
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class TabNavigationRequest
    {
        public TabModel TabModel { set; get; }
        public bool ShowActionButtons { set; get; }
    }
}

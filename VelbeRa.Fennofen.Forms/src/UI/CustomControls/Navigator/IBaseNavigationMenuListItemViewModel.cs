using VelbeRa.Fennofen.Dto;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    /// <summary>A list or smart-list row of the navigator; tapping it opens the list.</summary>
    public interface IBaseNavigationMenuListItemViewModel
    {
        NavigationMenuItem Item { get; set; }
        string ListId { get; }
        string Label { get; }
        Color CellBackgroundColor { get; set; }
        string AutomationId { get; }
        void GoToList();
    }
}

using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Forms.Services.NavigationHandler
{
    /// <summary>Opens the home page, a list, a smart list or an item by its ids.</summary>
    public interface INavigationHandler
    {
        Task NavigateToHomePageOrWelcomePage(bool putOnTopOfTheNavigationStack = false);
        Task HandleListNavigation(int listId);
        Task HandleListNavigation(string fennofenListId, bool putOnTopOfTheNavigationStack = false);
        Task HandleSelectionNavigation(int smartListId, int workspaceId = 0);
        Task HandleSelectionNavigation(string smartListFennofenId, int workspaceId = 0, bool putOnTopOfTheNavigationStack = false);
        Task HandleItemNavigation(int itemId, bool putOnTopOfTheNavigationStack = false);
    }
}

/*
 * Routes the app to the home, list, selection or item pages, first checking local data and network
 * state to decide whether the target can be opened. List and selection targets are looked up
 * through the list service. If a target is missing while offline, a network-connection exception
 * is thrown instead of navigating. Item targets are type-checked when online to reject meetings,
 * then loaded, and a missing item becomes ItemNotFound or NetworkConnection depending on
 * connectivity. Integer ids are converted to list id strings with ToFennofenListId before the
 * string-based overloads run.
 */
using System.Net.Http;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.Welcome;

namespace VelbeRa.Fennofen.Forms.Services.NavigationHandler
{
    public class NavigationHandler : INavigationHandler
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IListService _listService;
        private readonly INetworkStateService _networkStateService;
        private readonly IFeatureChecker _featureChecker;
        private readonly IItemService _itemService;

        private bool IsWelcomePageEnabled => _featureChecker.IsEnabled(Features.WelcomeScreen);

        public NavigationHandler(INavigationService navigationService, IProfileService profileService, IFeatureChecker featureChecker, IListService listService, INetworkStateService networkStateService, IItemService itemService)
        {
            _profileService = profileService;
            _featureChecker = featureChecker;
            _listService = listService;
            _networkStateService = networkStateService;
            _itemService = itemService;
            _navigationService = navigationService;
        }

        public async Task NavigateToHomePageOrWelcomePage(bool putOnTopOfTheNavigationStack = false)
        {
            // The welcome page is chosen only when the feature is enabled and the user either
            // prefers it or has no homepage list id. For example, with the feature on, a list home
            // type and an empty id, the result is the welcome page. With the feature off, the list
            // page opens even with an empty id.
            var homePageListId = _profileService.CurrentProfile.UserInfo.HomepageListId;
            var userHomePageType = _profileService.CurrentProfile.UserInfo.UserSettings.HomePageType;
            if (IsWelcomePageEnabled && (userHomePageType == HomePageType.Welcomepage || string.IsNullOrEmpty(homePageListId)))
                await _navigationService.NavigateTo<WelcomePageViewModel>(putOnTopOfTheNavigationStack);
            else
                await _navigationService.NavigateTo<ListPageViewModel>(homePageListId, putOnTopOfTheNavigationStack);
        }

        /// <summary>
        /// Delegates with putOnTopOfTheNavigationStack left at false.
        /// </summary>
        public async Task HandleListNavigation(int listId)
        {
            await HandleListNavigation(listId.ToFennofenListId());
        }

        /// <summary>
        /// Passes true to the conversion for smart list ids; the stack flag is not forwarded, so it
        /// stays false.
        /// </summary>
        public async Task HandleSelectionNavigation(int smartListId, int workspaceId = 0)
        {
            var smartListFennofenId = smartListId.ToFennofenListId(true);
            await HandleSelectionNavigation(smartListFennofenId, workspaceId);
        }

        public async Task HandleSelectionNavigation(string smartListFennofenId, int workspaceId = 0, bool putOnTopOfTheNavigationStack = false)
        {
            var list = await _listService.GetListById(smartListFennofenId);
            // Only a missing list while offline blocks navigation. Online with no local list, or
            // offline with a stored list, it still navigates.
            if (!_networkStateService.IsNetworkConnectedAndServerReachable() && list == null)
            {
                throw new FennofenApiException(FennofenApiException.ErrorEnum.NetworkConnection);
            }
            await _navigationService.NavigateTo<ListPageViewModel>(new WorkspaceNavigationRequest { SmartListId = smartListFennofenId, WorkspaceId = workspaceId }, putOnTopOfTheNavigationStack);
        }

        public async Task HandleListNavigation(string fennofenListId, bool putOnTopOfTheNavigationStack = false)
        {
            var list = await _listService.GetListById(fennofenListId);
            if (!_networkStateService.IsNetworkConnectedAndServerReachable() && list == null)
            {
                throw new FennofenApiException(FennofenApiException.ErrorEnum.NetworkConnection);
            }
            await _navigationService.NavigateTo<ListPageViewModel>(fennofenListId, putOnTopOfTheNavigationStack);
        }

        public async Task HandleItemNavigation(int itemId, bool putOnTopOfTheNavigationStack = false)
        {
            // The meeting check runs only when online; offline, any item goes straight to the
            // local lookup.
            if (_networkStateService.IsNetworkConnectedAndServerReachable())
            {
                var type = await _itemService.GetItemType(itemId);
                if (type == ItemType.Meeting)
                {
                    throw new FennofenException(AppResources.MeetingItemsNotSupported);
                }
            }

            var item = await _itemService.GetByServerId(itemId, true);
            // Connectivity is read again here, so the error reflects the current state: online
            // gives ItemNotFound, offline gives NetworkConnection.
            if (item == null)
            {
                if (_networkStateService.IsNetworkConnectedAndServerReachable())
                {
                    throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
                }

                throw new FennofenApiException(FennofenApiException.ErrorEnum.NetworkConnection);
            }

            await _navigationService.NavigateTo<ItemDetailsPageViewModel>(new NavigateToItemRequest { ServerId = itemId }, putOnTopOfTheNavigationStack);
        }
    }
}

/*
 * Base behaviour for app-link actions: it reads the link held by the app-links service, cast to
 * the action's link type, checks login and the link's domain, runs the action and turns failures
 * into an error dialog. ExecuteAppLink is the entry point. It sends the link to the profiles list
 * when no user is logged in, and otherwise calls ProceedExecutingAppLinkAction. That method
 * validates the domain and then calls the overridable ProceedExecution inside the error catcher.
 * Subclasses override ProceedExecution, HandleException, GetErrorMessage or
 * ItemNotFoundErrorMessage, and can call NavigateToList to open a list from an id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Pages.Welcome;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions
{
    public class BaseAppLinkAction<T> : IAppLinkAction where T : class, IAppLink
    {
        protected readonly IAppLinksService AppLinksService;
        protected readonly INavigationService NavigationService;
        protected readonly IProfileService ProfileService;

        protected readonly ErrorCatcher ErrorCatcher;
        protected readonly IDialogService DialogService;
        protected readonly INavigationHandler NavigationHandler;

        /// <summary>
        /// Evaluated on every access, so it reflects the service's link at that moment. It is null
        /// after the link is cleared or when the stored link is not a T.
        /// </summary>
        protected T CurrentAppLink => AppLinksService.CurrentAppLink as T;

        public BaseAppLinkAction(INavigationService navigationService,
            IProfileService profileService,
            IAppLinksService appLinksService, IDialogService dialogService, INavigationHandler navigationHandler, ErrorCatcher errorCatcher)
        {
            NavigationService = navigationService;
            ProfileService = profileService;
            AppLinksService = appLinksService;
            ErrorCatcher = errorCatcher;
            DialogService = dialogService;
            NavigationHandler = navigationHandler;
        }

        public virtual async Task ExecuteAppLink()
        {
            if (ProfileService.UserIsLoggedIn)
            {
                await ProceedExecutingAppLinkAction();
            }
            else
            {
                // Without a logged-in user the link is not executed; it is handed to the profiles
                // list page as a parameter.
                await NavigationService.NavigateTo<ProfilesListViewModel>(CurrentAppLink, true);
            }
        }

        public virtual async Task ProceedExecutingAppLinkAction()
        {
            // The domain check and ProceedExecution run as one block given to the error catcher,
            // with HandleException passed alongside it.
            var task = ErrorCatcher.WrapAsync(async () =>
            {
                if (!IsValidDomain())
                {
                    throw new FennofenException(AppResources.InvalidAppLink);
                }

                await ProceedExecution();
            }, null, HandleException);
            await task;
        }

        private bool IsValidDomain()
        {
            // The domain is the path segment just before the first workspace route; if that route
            // is absent, the segment before the dashboard route, and failing that the one before
            // the item route. An index must be above 0, so a route in first position yields no
            // domain. Example: segments "/", "team/", workspace route, "12" give index 2, so
            // "team/" is taken with its trailing slash.
            var workspaceIndex = Array.FindIndex(CurrentAppLink.Uri.Segments, s => s.EqualsIgnoreCase(AppLinkRoutes.Workspace));
            var dashboardIndex = Array.FindIndex(CurrentAppLink.Uri.Segments, s => s.EqualsIgnoreCase(AppLinkRoutes.Dashboard));
            var itemIndex = Array.FindIndex(CurrentAppLink.Uri.Segments, s => s.EqualsIgnoreCase(AppLinkRoutes.Item));
            
            var fennofenDomain = string.Empty;
            if (workspaceIndex > 0)
            {
                fennofenDomain = CurrentAppLink.Uri.Segments[workspaceIndex - 1];
            }
            else if (dashboardIndex > 0)
            {
                fennofenDomain = CurrentAppLink.Uri.Segments[dashboardIndex - 1];
            }
            else if (itemIndex > 0)
            {
                fennofenDomain = CurrentAppLink.Uri.Segments[itemIndex - 1];
            }

            // A link with none of the three routes, or with the route first, is rejected.
            if (fennofenDomain.IsNullOrEmpty())
            {
                return false;
            }
            // Both checks must pass. First, the lower-cased full URI must contain either the
            // current domain or the current profile's API URL. Second, the current domain must end
            // with the extracted segment, ignoring case.
            var isValid = CurrentAppLink.Uri != null && (CurrentAppLink.Uri.AbsoluteUri.ToLower().Contains(ProfileService.CurrentDomain.ToLower())
                                                      || CurrentAppLink.Uri.AbsoluteUri.ToLower().Contains(ProfileService.CurrentProfile.ApiInfo.ApiUrl.ToLower()));
            return ProfileService.CurrentDomain.EndsWithIgnoreCase(fennofenDomain) && isValid;
        }

        protected virtual async Task ProceedExecution()
        {
            await NavigationService.NavigateTo<WelcomePageViewModel>(true);
            AppLinksService.ClearCurrentAppLink();
        }

        protected virtual async Task HandleException(System.Exception exception)
        {
            // ContinueWith shows the error dialog after the navigation task completes, whether it
            // succeeded or failed. The link is then cleared.
            await NavigationHandler.NavigateToHomePageOrWelcomePage(true)
                .ContinueWith(task => DialogService.ShowErrorAsync(GetErrorMessage(exception)));
            AppLinksService.ClearCurrentAppLink();
        }

        /// <summary>
        /// API errors of the three listed types get localized texts. Any other exception, including
        /// API errors of other types, keeps its own Message.
        /// </summary>
        protected virtual string GetErrorMessage(System.Exception exception)
        {
            var message = exception.Message;
            if (exception is FennofenApiException fennofenApiException)
            {
                switch (fennofenApiException.ErrorType)
                {
                    case FennofenApiException.ErrorEnum.ITEM_NOT_FOUND:
                        message = ItemNotFoundErrorMessage();
                        break;
                    case FennofenApiException.ErrorEnum.UNKNOWN_ERROR:
                        message = AppResources.UnknownErrorMessage;
                        break;
                    case FennofenApiException.ErrorEnum.NO_ACCESS:
                        message = AppResources.NoAccess;
                        break;
                    default:
                        message = exception.Message;
                        break;
                }
            }
            return message;
        }

        /// <summary>
        /// Virtual so a subclass can supply its own text for ITEM_NOT_FOUND.
        /// </summary>
        protected virtual string ItemNotFoundErrorMessage()
        {
            return AppResources.PageCouldNotBeOpened;
        }

        /// <summary>
        /// Smart-list ids are checked first and open a selection scoped to workspaceId, so an id
        /// matching both tests takes that path. Plain list ids open the list. A null id, or an id
        /// matching neither test, throws a FennofenException with the page-could-not-be-opened
        /// text.
        /// </summary>
        protected async Task NavigateToList(string fennofenListId, int workspaceId = 0)
        {
            if (fennofenListId == null)
            {
                throw new FennofenException(AppResources.PageCouldNotBeOpened);
            }

            if (fennofenListId.IsSmartListId())
            {
                await NavigationHandler.HandleSelectionNavigation(fennofenListId, workspaceId, true);
            }
            else if (fennofenListId.IsListId())
            {
                await NavigationHandler.HandleListNavigation(fennofenListId, true);
            }
            else
            {
                throw new FennofenException(AppResources.PageCouldNotBeOpened);
            }
        }
    }
}

/*
 * Maps an app link's action type to a newly built action object, handing each one the services
 * injected here. Profile, collection, item and workspace links get their dedicated actions, and
 * any other type gets a plain base action. The resolver itself keeps no per-link state.
 */
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions.Resolver
{
    public class AppLinkActionResolver : IAppLinkActionResolver
    {
        /// <summary>
        /// The injected services are held only to be passed on to the actions this resolver
        /// creates.
        /// </summary>
        private readonly IAppLinksService _appLinksService;
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        /// <summary>
        /// Only the profile action takes the scheduler; no other action receives it.
        /// </summary>
        private readonly IFennofenScheduler _scheduler;
        private readonly INavigationHandler _navigationHandler;
        private readonly IDialogService _dialogService;
        private readonly ErrorCatcher _errorCatcher;

        public AppLinkActionResolver(INavigationService navigationService,
            IProfileService profileService,
            IAppLinksService appLinksService,
            IFennofenScheduler scheduler,
            INavigationHandler navigationHandler,
            IDialogService dialogService,
            ErrorCatcher errorCatcher)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _appLinksService = appLinksService;
            _scheduler = scheduler;
            _navigationHandler = navigationHandler;
            _dialogService = dialogService;
            _errorCatcher = errorCatcher;
        }

        /// <summary>
        /// Each call returns a new action instance, so actions share only the injected services. A
        /// null entry throws NullReferenceException when its LinkActionType is read.
        /// </summary>
        public IAppLinkAction ResolveAppLinkAction(IAppLink appLinkEntry)
        {
            switch (appLinkEntry.LinkActionType)
            {
                case AppLinkActionType.Profile:
                    // This constructor takes its arguments in a different order from the others,
                    // with the scheduler and error catcher before the dialog service.
                    return new AuthenticateProfileLinkAction(_navigationService,
                        _profileService,
                        _scheduler,
                        _appLinksService,
                        _errorCatcher,
                        _dialogService,
                        _navigationHandler);
                case AppLinkActionType.Collection:
                    return new CollectionLinkAction(_navigationService,
                        _profileService,
                        _appLinksService,
                        _dialogService,
                        _navigationHandler,
                        _errorCatcher);
                case AppLinkActionType.Item:
                    return new ItemLinkAction(_navigationService,
                        _profileService,
                        _appLinksService,
                        _dialogService,
                        _navigationHandler,
                        _errorCatcher);
                case AppLinkActionType.Workspace:
                    // The navigation handler comes before the dialog service here, matching this
                    // action's constructor order.
                    return new WorkspaceLinkAction(_navigationService,
                        _profileService,
                        _appLinksService,
                        _navigationHandler,
                        _dialogService,
                        _errorCatcher);
                // Any other action type falls back to the base action typed on AppLink rather than
                // AppLinkWithId.
                default:
                    return new BaseAppLinkAction<AppLink>(_navigationService,
                        _profileService,
                        _appLinksService,
                        _dialogService,
                        _navigationHandler,
                        _errorCatcher);
            }
        }
    }
}

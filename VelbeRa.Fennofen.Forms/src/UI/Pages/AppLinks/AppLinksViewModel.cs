/*
 * Resumes a pending app-link action when this page is reached. It runs the action only when the
 * navigation parameters carry an IAppLink and the app-links service reports both link and action
 * as initialized; otherwise arriving here does nothing beyond base handling.
 */
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Core.Navigation;

namespace VelbeRa.Fennofen.Forms.UI.Pages.AppLinks
{
    public class AppLinksViewModel : NavigationViewModel
    {
        private readonly IAppLinksService _appLinksService;

        public AppLinksViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IAppLinksService appLinksService,
            ErrorCatcher errorCatcher
        ) : base(navigationService, analytics, errorCatcher, dialogService: dialogService)
        {
            _appLinksService = appLinksService;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Both conditions are needed: a link in the parameters alone is not enough if the
            // service has not yet set up the link and its action.
            if (parameters.GetData<IAppLink>() != null && _appLinksService.AppLinkAndActionAreInitialized())
            {
                _appLinksService.ProceedWithExecutingAppLinkAction();
            }

            // Runs on every arrival, whether or not an action was executed.
            Disposables.Dispose();
        }
    }
}

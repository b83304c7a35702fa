/*
 * Handles an app link that logs in with QR data. Opening the link shows the app-link page.
 * Proceeding deactivates the current profile, creates a new profile from the link's full URI and
 * sends the user to PIN setup. The profile work is an Rx chain that is subscribed on the
 * scheduler's task pool and observed on its Dispatcher, so OnProfileAuthenticated and the error
 * callback run on the Dispatcher. Failures go to the overridden HandleException, which opens an
 * already existing profile instead of reporting the duplicate as an error.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.AppLinks;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions
{
    public class AuthenticateProfileLinkAction : BaseAppLinkAction<AppLink>
    {
        private readonly IFennofenScheduler _scheduler;

        public AuthenticateProfileLinkAction(
            INavigationService navigationService,
            IProfileService profileService,
            IFennofenScheduler scheduler,
            IAppLinksService appLinksService,
            ErrorCatcher errorCatcher,
            IDialogService dialogService,
            INavigationHandler navigationHandler) : base(navigationService, profileService, appLinksService, dialogService, navigationHandler, errorCatcher)
        {
            _scheduler = scheduler;
        }

        /// <summary>
        /// Skips the base class's logged-in check and does not call ProceedExecutingAppLinkAction
        /// itself; it only opens the app-link page with the current link as its parameter.
        /// </summary>
        public override async Task ExecuteAppLink()
        {
            await NavigationService.NavigateTo<AppLinksViewModel>(CurrentAppLink);
        }

        public override Task ProceedExecutingAppLinkAction()
        {
            // The URI is copied into a local before the chain starts because ClearCurrentAppLink
            // below runs as soon as Subscribe returns, which can be before the task-pool work
            // reads the link.
            var link = CurrentAppLink.Uri.ToString();
            // SelectMany makes profile creation wait until deactivation emits. The created profile
            // is then marked as a QR-login profile before it reaches OnProfileAuthenticated.
            ProfileService.DeactivateCurrentProfile().SelectMany(_ => ProfileService.CreateWithQrData(link)).Do(p =>
            {
                p.ProfileType = ProfileType.QRLogin;
            }).SubscribeOn(_scheduler.TaskPool).ObserveOn(_scheduler.Dispatcher).Subscribe(OnProfileAuthenticated, e =>
            {
                HandleException(e);
            });

            // The method returns without waiting for the chain, so the link is cleared whether or
            // not authentication later succeeds.
            AppLinksService.ClearCurrentAppLink();
            return Task.CompletedTask;
        }

        private void OnProfileAuthenticated(Profile profile)
        {
            NavigationService
                .NavigateTo<PinSetupViewModel>(
                    new ProfileRequest(profile, ProfileRequestType.NewProfile),
                    true);
        }

        /// <summary>
        /// A ProfileAlreadyExistsException carries the existing profile, which is loaded rather
        /// than shown as an error. Any other error goes to the profiles list: the message "Invalid
        /// one time token." is replaced with the localized expired-link message, and every other
        /// exception is passed on unchanged.
        /// </summary>
        protected override async Task HandleException(System.Exception ex)
        {
            if (ex is ProfileAlreadyExistsException profileAlreadyExistsException)
            {
                var profileLoadingRequest = new ProfileLoadingRequest
                {
                    RequestType = ProfileLoadingRequestType.LoadProfile,
                    Profile = profileAlreadyExistsException.Profile
                };
                await NavigationService.NavigateTo<ProfileLoadingViewModel>(profileLoadingRequest);
            }
            else
            {
                var exception = ex.Message.Equals("Invalid one time token.") ? new System.Exception(AppResources.AppLinkExpiredErrorMessage) : ex;
                await NavigationService.NavigateTo<ProfilesListViewModel>(exception, true);
            }
        }
    }
}

/*
 * Drives the profile loading page. OnNavigatedTo stores the ProfileLoadingRequest, and Initialize
 * either loads the profile directly or first runs QR authentication. QR authentication runs on the
 * task pool and reports back on the current-thread scheduler. A newly created profile then goes to
 * the profiles list, while a reauthenticated one is loaded. OnProfileActivated applies the
 * profile's features, locale and session timer, then opens a pending app link or the home/welcome
 * page. OnError loads an already existing profile, asks for proxy credentials and retries, or
 * returns to the profiles list with the error.
 */
using Prism.Navigation;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Popups.Proxy;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Controls.Localization;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    public partial class ProfileLoadingViewModel : NavigationViewModel
    {
        private readonly IFennofenScheduler _scheduler;
        private readonly IProfileService _profileService;
        private readonly IProfileLoader _profileLoader;
        private readonly IProfileBasedRestClient _restClient;
        private readonly IJobManager _jobManager;
        private readonly IFeatureChecker _featureChecker;
        private readonly IUserActivityService _userActivityService;
        private readonly IAppLinksService _appLinksService;
        private readonly INavigationHandler _navigationHandler;

        private string _errorMessage;
        private bool _shouldDisplayError;
        /// <summary>
        /// Set just before leaving for the profiles list with a newly verified QR profile;
        /// OnNavigatedFrom passes it on as IsNavigatingBetweenPopups.
        /// </summary>
        private bool _isNavigating;

        /// <summary>
        /// Kept so Initialize can rerun the same request after proxy credentials are added.
        /// </summary>
        private ProfileLoadingRequest _profileLoadingRequest;

        public bool ShouldDisplayError
        {
            get => _shouldDisplayError;
            set => SetProperty(ref _shouldDisplayError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);

                // A non-empty message shows the error, and null or empty hides it, so
                // ShouldDisplayError always follows ErrorMessage.
                ShouldDisplayError = !string.IsNullOrEmpty(value);
            }
        }

        public ProfileLoadingViewModel(INavigationService navigationService, IDialogService dialogService, IFennofenScheduler scheduler, IProfileService profileService, IProfileLoader profileLoader, IProfileBasedRestClient restClient, IAnalytics analytics,
                                       IJobManager jobManager, IFeatureChecker featureChecker, IUserActivityService userActivityService, IAppLinksService appLinksService, ErrorCatcher errorCatcher, INavigationHandler navigationHandler) :
            base(navigationService, analytics, errorCatcher, dialogService)
        {
            _scheduler = scheduler;
            _profileService = profileService;
            _profileLoader = profileLoader;
            _restClient = restClient;
            _jobManager = jobManager;
            _featureChecker = featureChecker;
            _userActivityService = userActivityService;
            _appLinksService = appLinksService;
            _navigationHandler = navigationHandler;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A navigation without request data leaves any earlier request in place and starts
            // nothing.
            var profileLoadingRequest = parameters.GetData<ProfileLoadingRequest>();

            if (profileLoadingRequest != null)
            {
                _profileLoadingRequest = profileLoadingRequest;

                Initialize();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Tells the receiving page whether this page left through its own navigation after
            // creating a QR profile.
            parameters.Add("IsNavigatingBetweenPopups", _isNavigating);

            base.OnNavigatedFrom(parameters);
        }

        private void Initialize()
        {
            // Every other request type goes to AuthenticateProfile, which acts only on the two QR
            // verification types and ignores anything else.
            if (_profileLoadingRequest.RequestType == ProfileLoadingRequestType.LoadProfile)
            {
                LoadProfile(_profileLoadingRequest.Profile);
            }
            else
            {
                AuthenticateProfile(_profileLoadingRequest);
            }
        }

        private void AuthenticateProfile(ProfileLoadingRequest profileLoadingRequest)
        {
            switch (profileLoadingRequest.RequestType)
            {
                case ProfileLoadingRequestType.VerifyNewQrProfile:
                    // The created profile is tagged as QR before subscribers see it. Results and
                    // errors arrive on the current-thread scheduler, and the subscription ends
                    // when Disposables is disposed.
                    _profileService.CreateWithQrData(profileLoadingRequest.QrString)
                                   .Do(p => p.ProfileType = ProfileType.Qr)
                                   .SubscribeOn(_scheduler.TaskPool)
                                   .ObserveOn(_scheduler.CurrentThread)
                                   .Subscribe(profile => OnProfileAuthenticated(profile, profileLoadingRequest.RequestType), OnError)
                                   .DisposeWith(Disposables);
                    break;
                case ProfileLoadingRequestType.VerifyExistingQrProfile:
                    // Unlike creation, the existing profile keeps its type, and success loads the
                    // profile instead of listing it.
                    _profileService.ReauthenticateWithQrData(profileLoadingRequest.Profile, profileLoadingRequest.QrString)
                                   .SubscribeOn(_scheduler.TaskPool)
                                   .ObserveOn(_scheduler.CurrentThread)
                                   .Subscribe(profile => OnProfileAuthenticated(profile, profileLoadingRequest.RequestType), OnError)
                                   .DisposeWith(Disposables);
                    break;
            }
        }

        private async void OnProfileAuthenticated(Profile profile, ProfileLoadingRequestType profileLoadingRequestType)
        {
            if (profileLoadingRequestType == ProfileLoadingRequestType.VerifyNewQrProfile)
            {
                // Set before the navigation is awaited, so OnNavigatedFrom, which runs during that
                // navigation, reports true.
                _isNavigating = true;

                await NavigateTo<ProfilesListViewModel>(new ProfileRequest(profile, ProfileRequestType.NewProfile), true);
            }
            else
            {
                LoadProfile(profile);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Token-expiration watching is set up again on every appearance.
            SubscribeForTokenExpiration(_restClient, _scheduler);
        }

        /// <summary>
        /// Sends the StartSynchronization message and starts the job manager, then returns the same
        /// profile as an already completed task.
        /// </summary>
        private Task<Profile> InitializeServices(Profile profile)
        {
            MessagingCenter.Send<string>("StartSynchronization", "StartLongRunningTaskMessage");
            _jobManager.Start();

            return Task.FromResult(profile);
        }

        private async void OnProfileActivated(Profile profile)
        {
            if (profile == null)
                return;

            // A profile whose API info has no feature list is deactivated, and the user is sent
            // back to the profiles list.
            if (profile?.ApiInfo?.Features == null)
            {
                await _profileService.DeactivateProfile(profile);

                await NavigateTo<ProfilesListViewModel>(true);

                return;
            }

            UpdateAppSettings(profile);

            // The inactivity timer uses this profile's session duration and starts only when
            // ForceLoggedInUserOut is enabled.
            if (_featureChecker.IsEnabled(Features.ForceLoggedInUserOut))
            {
                _userActivityService.SetSessionDuration(profile.InactiveSessionDuration);
                _userActivityService.StartDeviceTimer();
            }

            // A pending app link takes priority over the usual home or welcome page.
            if (_appLinksService.AppLinkAndActionAreInitialized())
            {
                await _appLinksService.ProceedWithExecutingAppLinkAction();
            }
            else
            {
                await _navigationHandler.NavigateToHomePageOrWelcomePage(true);
            }
        }

        private void UpdateAppSettings(Profile profile)
        {
            DtoConfigurator.UpdateFeaturesList(profile.ApiInfo.Features);
            
            TranslateManager.SetLocale(profile.UserInfo.LocaleCode);
            TranslateManager.SetLanguage(profile.UserInfo.LanguageCode);
            TranslateManager.SetTimeZoneIanaId(profile.UserInfo.TimeZoneIanaId);
            
            // The resource culture is built from the language code; for example, "de" makes
            // AppResources resolve German strings.
            LocalizationResources.AppResources.Culture = new System.Globalization.CultureInfo(profile.UserInfo.LanguageCode);
        }

        private async void OnError(Exception ex)
        {
            // Every error is reported to analytics before it is handled.
            Analytics.Exception(ex);

            // An already existing profile is not treated as a failure; the profile carried by the
            // exception is loaded instead.
            if (ex is ProfileAlreadyExistsException profileAlreadyExistsException)
            {
                LoadProfile(profileAlreadyExistsException.Profile);
            }
            else if (ex is FennofenApiException fennofenApiException && fennofenApiException.ErrorType == FennofenApiException.ErrorEnum.ProxyAuthenticationRequired)
            {
                // A null result counts as no credentials. If credentials were added, Initialize
                // reruns the stored request; otherwise the original error goes to the profiles
                // list.
                var result = await NavigateToAndGetResult<ProxyAuthenticationViewModel, ProxyAuthenticationResult>();

                if (result?.IsCredentialsAdded ?? false)
                {
                    Initialize();
                }
                else
                {
                    await NavigateTo<ProfilesListViewModel>(ex, true);
                }
            }
            else if (!ex.Message.Equals("Unauthorized"))
            {
                // An expired one time token is replaced by the localized QR-expired message. Any
                // other error except an exact "Unauthorized" message is passed on unchanged, and
                // that one causes no navigation here.
                var exception = ex.Message.Equals("Invalid one time token.") ? new Exception(LocalizationResources.AppResources.QRCodeExpiredErrorMessage) : ex;

                await NavigateTo<ProfilesListViewModel>(exception, true);
            }
        }
    }
}

/*
 * Authenticates a user for a profile, either reauthenticating an existing profile or creating a
 * new one, through a username and password form or through SAML. On navigation it takes ApiInfo
 * from the existing profile or from the navigation parameters, derives the SAML URLs from it and
 * picks which view to show from its authentication type. Both the overridden AuthenticateProfile
 * and SamlAuthCommand call the profile service on the scheduler's task pool and observe the result
 * on the dispatcher. Results go to OnProfileAuthenticated or OnError, and the subscriptions are
 * tied to Disposables. A flag set on success is handed on in the navigation parameters when the
 * page is left.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    public class ManualProfileAuthenticationViewModel : BaseProfileAuthenticationViewModel
    {
        private readonly IProfileService _profileService;
        private readonly IFennofenScheduler _scheduler;
        
        
        /// <summary>
        /// Comes from the existing profile when there is one, otherwise from the navigation
        /// parameters; it drives the SAML URLs, which view is shown and the profile creation calls.
        /// </summary>
        private ApiInfo _apiInfo;

        private string _samlUrl;
        private string _samlSessionUrl;
        private bool _shouldShowFormsView;
        private bool _shouldShowSamlView;
        /// <summary>
        /// Set only after a successful authentication and reported as "IsNavigatingBetweenPopups"
        /// when navigating away.
        /// </summary>
        private bool _isNavigating;
        private string _userName;
        private string _password;

        /// <summary>
        /// Raised with a null sender and null args whenever an error is handled, so the view can
        /// bring the error into sight.
        /// </summary>
        public event EventHandler ScrollToTop;

        public string UserName
        {
            get => _userName;
            set
            {
                // Clears the error before storing the value, so editing either credential hides a
                // stale error; this runs even when the value is unchanged.
                SetErrorVisibility();
                SetProperty(ref _userName, value, nameof(UserName));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                SetErrorVisibility();
                SetProperty(ref _password, value, nameof(Password));
            }
        }

        private void SetErrorVisibility()
        {
            if (ShouldDisplayError)
            {
                ShouldDisplayError = false;
            }
        }

        public string SamlUrl
        {
            get => _samlUrl;
            set => SetProperty(ref _samlUrl, value, nameof(SamlUrl));
        }

        public string SamlSessionUrl
        {
            get => _samlSessionUrl;
            set => SetProperty(ref _samlSessionUrl, value, nameof(SamlSessionUrl));
        }

        public ICommand SamlAuthCommand { get; }

        public bool ShouldShowSamlView
        {
            get => _shouldShowSamlView;
            set => SetProperty(ref _shouldShowSamlView, value, nameof(ShouldShowSamlView));
        }

        public bool ShouldShowFormsView
        {
            get => _shouldShowFormsView;
            set => SetProperty(ref _shouldShowFormsView, value, nameof(ShouldShowFormsView));
        }

        public ApiInfo ApiInfo
        {
            get => _apiInfo;
            set => SetProperty(ref _apiInfo, value, nameof(ApiInfo));
        }

        public ManualProfileAuthenticationViewModel(INavigationService navigationService,
            IProfileService profileService,
            IFennofenScheduler scheduler,
            IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher) 
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _profileService = profileService;
            _scheduler = scheduler;

            SamlAuthCommand = new Command(OnSamlAuth);
        }
        

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // An existing profile takes precedence, and the parameters are not read at all in that
            // case.
            if (ExistingProfile != null)
            {
                ApiInfo = ExistingProfile.ApiInfo;
            }
            else
            {
                var data = parameters.GetData<ApiInfo>();

                // Without data in the parameters, ApiInfo keeps whatever value it already had.
                if (data != null)
                {
                    ApiInfo = data;
                }
            }

            if (ApiInfo != null)
            {
                // A null ApiUrl becomes empty, so the session URL is just the relative path. The
                // path is appended with no separator: an ApiUrl of "x/" gives
                // "x/fennofen/api/session/samllogin".
                SamlUrl = ApiInfo.ApiUrl ?? @"";
                SamlSessionUrl = $"{SamlUrl}fennofen/api/session/samllogin";

                // For any authentication type other than Saml or Web, both views stay hidden.
                ShouldShowSamlView = ApiInfo?.AuthenticationType == AuthenticationType.Saml;
                ShouldShowFormsView = ApiInfo?.AuthenticationType == AuthenticationType.Web;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Added before the base call so the base handling sees the flag.
            parameters.Add("IsNavigatingBetweenPopups", _isNavigating);
            base.OnNavigatedFrom(parameters);
        }

        protected override void AuthenticateProfile()
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                ActivityKind.Internal,
                parentContext: default,
                tags: OpenTelemetryUtils.GetLogProperties("User Credentials Popup",
                    "User entered and submitted credentials."),
                links: null,
                startTime: default,
                name: "User interacted with UI.");
            
            // Only the form error branch in OnError resets this here; success is passed on to the
            // base class.
            IsBusy = true;

            // An existing profile is reauthenticated with the typed credentials; otherwise a new
            // profile is created against ApiInfo.
            if (ExistingProfile != null)
            {
                _profileService.ReauthenticateByUserInput(ExistingProfile, UserName, Password)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnProfileAuthenticated, OnError)
                    .DisposeWith(Disposables);
            }
            else
            {
                _profileService.CreateByUserInput(ApiInfo, UserName, Password)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnProfileAuthenticated, OnError)
                    .DisposeWith(Disposables);
            }
        }

        protected override void OnProfileAuthenticated(Profile profile)
        {
            // Clears any earlier error before the base class handles the authenticated profile.
            ErrorMessage = string.Empty;
            // Marks that leaving this page is part of the success flow, so OnNavigatedFrom reports
            // true.
            _isNavigating = true;

            base.OnProfileAuthenticated(profile);
        }

        public override Task<INavigationResult> NavigateBack(bool refreshBack = false)
        {
            // When reauthenticating, back goes to the profiles list instead of the previous page.
            if (ExistingProfile != null)
                return NavigateTo<ProfilesListViewModel>(true);

            return base.NavigateBack(refreshBack);
        }

        private void OnSamlAuth(object param)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                ActivityKind.Internal,
                parentContext: default,
                tags: OpenTelemetryUtils.GetLogProperties("User Credentials Popup",
                    "User has chosen to login with SAML."),
                links: null,
                startTime: default,
                name: "User interacted with UI.");
            
            // The command parameter must be SamlAuthEventArgs; the cast throws for any other type.
            // Its cookies and auth name are passed to the profile service.
            SamlAuthEventArgs args = (SamlAuthEventArgs) param;

            // Same split as the form path: an existing profile is updated through SAML, otherwise
            // a new profile is fetched using ApiInfo.
            if (ExistingProfile != null)
            {
                _profileService.GetExistingUserProfileWithSaml(ExistingProfile , ApiInfo, args.Cookies, args.AuthName).SubscribeOn(_scheduler.TaskPool) 
                    .ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnProfileAuthenticated, OnError)
                    .DisposeWith(Disposables);
            }
            else
            {
                _profileService.GetUserProfileWithSaml(ApiInfo, args.Cookies, args.AuthName)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnProfileAuthenticated, OnError)
                    .DisposeWith(Disposables);
            }
        }

        /// <summary>
        /// Used as the Rx error handler; being async void, it can await navigation and dialogs
        /// without the caller waiting.
        /// </summary>
        private async void OnError(Exception ex)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                ActivityKind.Internal,
                parentContext: default,
                tags: OpenTelemetryUtils.GetLogProperties("Url Credentials Popup", "OnError", exceptionMessage: ex.Message),
                links: null,
                startTime: default,
                name: "Error caught.");
            
            ScrollToTop?.Invoke(null, null);
            
            // The exception carries the already known profile, which is loaded instead of showing
            // an error.
            if (ex is ProfileAlreadyExistsException)
            {
                var profileLoadingParameters = new ProfileLoadingRequest
                {
                    RequestType = ProfileLoadingRequestType.LoadProfile,
                    Profile = ((ProfileAlreadyExistsException) ex).Profile
                };
                
                // Clears the pop-up stack before moving on to the loading page for that profile.
                NavigationService.ClearPopupStackAsync();
                await NavigateTo<ProfileLoadingViewModel>(profileLoadingParameters, false);
            }
            else if (ShouldShowSamlView)
            {
                // The SAML view has no inline error area, so the message is shown in a dialog.
                await DialogService.ShowErrorAsync(ex.Message);
            }
            else
            {
                // The form view ends the busy state and shows the message inline.
                // ShouldDisplayError is cleared again as soon as either credential changes.
                IsBusy = false;
                ErrorMessage = ex.Message;
            }
        }
    }
}

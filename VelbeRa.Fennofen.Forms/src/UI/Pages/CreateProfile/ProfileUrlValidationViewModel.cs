/*
 * Lets the user submit a backend URL from a popup. It checks the URL in one of two ways, each run
 * as a reactive chain: the chain works on the task pool and reports back on the dispatcher so
 * bound properties and navigation change on the UI thread. A plain http/https URL is checked for
 * reachability, its ApiInfo is fetched and the popup hands over to manual authentication. Text
 * containing '@' is read as "user:password:pin@url" and creates and saves a profile directly.
 * Every failure goes to OnError, which either navigates elsewhere or shows the message and clears
 * the pending app link.
 */
using Prism.Navigation;
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Popups.Proxy;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Core.Navigation;
using LocalizationResources;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    public class ProfileUrlValidationViewModel : BasePopupViewModel
    {
        private readonly IProfileService _profileService;
        private readonly IFennofenScheduler _scheduler;
        private readonly INetworkStateService _networkStateService;
        private readonly IAppLinksService _appLinksService;

        /// <summary>
        /// The entry starts with the scheme filled in; IsUrlValid accepts only http and https.
        /// </summary>
        private string _apiUrl = "https://";
        private bool _isButtonBusy;
        private string _errorMessage;
        private bool _shouldDisplayError;
        private bool _isApiUrlEntryFocused;
        /// <summary>
        /// Becomes true only in OnGetApiInfo, just before leaving for manual authentication;
        /// OnNavigatedFrom reports it.
        /// </summary>
        private bool _isNavigating = false;

        public ICommand CheckUrlCommand { get; }
        /// <summary>
        /// Raised with null sender and args at the start of every OnError call.
        /// </summary>
        public event EventHandler ScrollToTop;

        public string ApiUrl
        {
            get => _apiUrl;
            set
            {
                // Any edit hides a shown error; ErrorMessage keeps its text until next set.
                if (ShouldDisplayError)
                {
                    ShouldDisplayError = false;
                }

                SetProperty(ref _apiUrl, value);
            }
        } 
        
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
                // Visibility follows the message: null or empty hides it, anything else shows it,
                // so clearing is done by assigning string.Empty.
                ShouldDisplayError = !string.IsNullOrEmpty(value);
            }
        }

        public bool ShouldDisplayError
        {
            get => _shouldDisplayError;
            set => SetProperty(ref _shouldDisplayError, value);
        }

        public bool IsButtonBusy
        {
            get => _isButtonBusy;
            set => SetProperty(ref _isButtonBusy, value);
        }

        public bool IsApiUrlEntryFocused
        {
            get => _isApiUrlEntryFocused;
            set => SetProperty(ref _isApiUrlEntryFocused, value);
        }

        public ProfileUrlValidationViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IProfileService profileService,
            IFennofenScheduler scheduler,
            INetworkStateService networkStateService,
            IAnalytics analytics,
            IAppLinksService appLinksService,
            ErrorCatcher errorCatcher
        ) : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _profileService = profileService;
            _scheduler = scheduler;
            _networkStateService = networkStateService;
            _appLinksService = appLinksService;

            CheckUrlCommand = new Xamarin.Forms.Command(CheckUrl, () => true);
        }

        public override void PopupOnClosed(bool withoutSelection = true)
        {
            base.PopupOnClosed(withoutSelection);
            // Closing this popup also clears the rest of the popup stack.
            NavigationService.ClearPopupStackAsync();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Links of type RedirectToLoginScreen leave the entry for the user; any other link
            // fills ApiUrl from its Uri and submits at once.
            if (parameters.GetData() is IAppLink appLink && appLink.LinkActionType != AppLinkActionType.RedirectToLoginScreen)
            {
                ApiUrl = appLink.Uri.AppendUri();
                CheckUrl();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Added before the base handler runs, under the key "IsNavigatingBetweenPopups".
            parameters.Add("IsNavigatingBetweenPopups", _isNavigating);
            base.OnNavigatedFrom(parameters);
        }

        public override void OnAppearing()
        {
            IsApiUrlEntryFocused = true;
            base.OnAppearing();
        }

        private void CheckUrl()
        {
            var logProperties = OpenTelemetryUtils.GetLogProperties("Url Validation Popup", "User submitted entered URL.");
            // The activity is disposed when this method returns, so it spans only the synchronous
            // part, not the network calls that finish later.
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, logProperties, name: "User interacted with UI.");
            IsButtonBusy = true;

            if (IsUrlForFastLogin())
            {
                DirectlyAuthenticateProfile();
                return;
            }

            if (IsUrlValid(ApiUrl))
            {
                // Handlers run on the dispatcher because both set bound properties and navigate.
                GetApiInfo(ApiUrl)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(
                        OnGetApiInfo,
                        OnError
                    );
            }
            else
            {
                // A malformed URL takes the same path as a server error: message shown, app link
                // cleared.
                OnError(new Exception(AppResources.InvalidUrl));
            }
        }

        /// <summary>
        /// Clears the popup stack first so this popup does not stay under the authentication page
        /// that receives the ApiInfo.
        /// </summary>
        private async void OnGetApiInfo(ApiInfo apiInfo)
        {
            IsButtonBusy = false;
            ErrorMessage = string.Empty;
            _isNavigating = true;
            await NavigationService.ClearPopupStackAsync();
            await this.NavigateTo<ManualProfileAuthenticationViewModel>(apiInfo, false);
        }

        private void OnError(Exception ex)
        {
            var logProperties = OpenTelemetryUtils.GetLogProperties("Url Validation Popup", nameof(OnError), ex.Message);
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, logProperties, name: "Error caught.");
            ScrollToTop?.Invoke(null, null);

            // A profile that already exists is loaded instead of being reported as an error.
            if (ex is ProfileAlreadyExistsException profileAlreadyExistsException)
            {
                var profileLoadingRequest = new ProfileLoadingRequest
                {
                    RequestType = ProfileLoadingRequestType.LoadProfile,
                    Profile = profileAlreadyExistsException.Profile
                };

                this.NavigateTo<ProfileLoadingViewModel>(profileLoadingRequest, false);
            }
            else if (ex is FennofenApiException fennofenApiException && fennofenApiException.ErrorType == FennofenApiException.ErrorEnum.ProxyAuthRequired)
            {
                this.NavigateTo<ProxyAuthenticationViewModel>(false);
            }
            else
            {
                // Only this generic branch drops the pending app link and shows the message; the
                // two navigating branches leave both untouched.
                _appLinksService.ClearCurrentAppLink();
                ErrorMessage = ex.Message;
                Analytics.Exception(ex);
            }

            // Reset in every branch so the button never stays busy after a failure.
            IsButtonBusy = false;
        }

        private bool IsUrlForFastLogin()
        {
            return GetFastLoginUrlIndex() > -1;
        }

        private void DirectlyAuthenticateProfile()
        {
            // Stages: validate the text after '@', check reachability and fetch ApiInfo, parse
            // credentials, create and save the profile, then navigate. A failure at any stage
            // skips the rest and reaches OnError. The subscription is disposed with
            // OnAppearingDisposables.
            GetFastLoginUrl()
                .SelectMany(GetApiInfo)
                .SelectMany(apiInfo =>
                    GetFastLoginCredentials()
                        .SelectMany(x => CreateProfile(apiInfo, x.userName, x.password, x.pin))
                )
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .Subscribe(
                    NavigateToProfileLoadingPage,
                    OnError
                )
                .DisposeWith(OnAppearingDisposables);
        }

        private IObservable<(string userName, string password, string pin)> GetFastLoginCredentials()
        {
            var urlLoginIndex = GetFastLoginUrlIndex();
            var authenticationPart = ApiUrl.Substring(0, urlLoginIndex).Split(':');

            if (authenticationPart.Length < 3)
            {
                return ThrowException("<user:password:pin@backend> or <user::pin@backend> are the only supported formats");
            }

            var userName = authenticationPart[0];
            var password = authenticationPart[1];
            var pin = authenticationPart[2]; 

            if (userName == string.Empty || pin == string.Empty)
            {
                return ThrowException("The username and pin are mandatory");
            }

            // Length is checked before digits, so the unanchored four-digit pattern below must
            // match the whole pin; "12a4" passes this check but fails the next.
            if (pin.Length != 4)
            {
                return ThrowException("The pin must have exactly four digits");
            }

            var regexPattern = "[0-9]{4}";

            if (!Regex.Match(pin, regexPattern).Success)
            {
                return ThrowException("The pin must only contain digits");
            }
            return Observable.Return((userName, password, pin));
        }

        private IObservable<string> GetFastLoginUrl()
        {
            var urlLoginIndex = GetFastLoginUrlIndex();
            // The URL is whatever follows the first '@'; IsUrlValid runs immediately, before any
            // subscription.
            var fastLoginUrl = ApiUrl.Substring(urlLoginIndex + 1);

            return IsUrlValid(fastLoginUrl) ?
                Observable.Return(fastLoginUrl) :
                Observable.Throw<string>(new Exception(AppResources.InvalidUrl));
        }

        private IObservable<ApiInfo> GetApiInfo(string url)
        {
            // The trimmed URL with AppendIfNotAdded("/") applied is used for both the reachability
            // check and the API request.
            string apiUrl = url.Trim().AppendIfNotAdded("/");

            // FromAsync defers the reachability check until subscription, so it runs on the
            // scheduler chosen by the caller's SubscribeOn; an unreachable address becomes a
            // CannotConnectToTheServer error.
            return Observable
                .FromAsync(() => _networkStateService.IsAddressAvailable(apiUrl))
                .SelectMany(
                    isAvailable => isAvailable ?
                        _profileService.GetApiInfo(apiUrl) :
                        Observable.Throw<ApiInfo>(new Exception(AppResources.CannotConnectToTheServer))
                );
        }

        private IObservable<Profile> CreateProfile(ApiInfo apiInfo, string userName, string password, string pin)
        {
            return _profileService
               .CreateByUserInput(apiInfo, userName, password)
               .SelectMany(profile =>
               {
                   // The pin is not passed to CreateByUserInput; it is set on the created profile
                   // before Save.
                   profile.ProfileInfo.Pin = pin;
                   return _profileService.Save(profile);
               });
        }

        private void NavigateToProfileLoadingPage(Profile profile)
        {
            var profileLoadingRequest = new ProfileLoadingRequest { RequestType = ProfileLoadingRequestType.LoadProfile, Profile = profile };
            this.NavigateTo<ProfileLoadingViewModel>(profileLoadingRequest);
        }

        private int GetFastLoginUrlIndex()
        {
            // -1 when there is no '@'; otherwise the index of the first one, which both parsers
            // split at.
            return ApiUrl.IndexOf('@');
        }

        private bool IsUrlValid(string url)
        {
            bool result = Uri.TryCreate(url, UriKind.Absolute, out var uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            return result;
        }

        private IObservable<(string userName, string password, string pin)> ThrowException(string message)
        {
            // Validation messages become errors in the observable so they reach OnError like any
            // other failure.
            return Observable.Throw<(string, string, string)>(new Exception(message));
        }
    }
}

/*
 * Popup view model that asks the user for a username and password for the configured HTTP proxy.
 * On navigation it builds a note naming the proxy address. Editing either field hides any error
 * that is currently shown. The authenticate command saves the entered credentials in application
 * settings, reinitializes both the plain and the profile-based REST clients, and closes the popup
 * with a result saying credentials were added.
 */
using System;
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Core.RestClient;

namespace VelbeRa.Fennofen.Forms.UI.Popups.Proxy
{
    public class
        ProxyAuthenticationViewModel : BasePopupViewModel
    {
        private readonly IApplicationSettingsService _applicationSettingsService;
        private bool _shouldDisplayError;
        private string _userName;
        private string _password;
        private readonly IHttpClientSettings _httpClientSettings;
        private string _proxyNote;
        private readonly IRestClient _restClient;
        private readonly IProfileBasedRestClient _profileBasedRestClient;

        /// <summary>
        /// Each read of this property builds a new command, and that command's can-execute check
        /// reads IsBusy each time it is evaluated.
        /// </summary>
        public ICommand AuthenticateCommand =>
            new ErrorCommand(Authenticate, () => !IsBusy);

        public string UserName
        {
            get => _userName;

            set
            {
                // Any shown error is hidden before the value is stored, even when the new value
                // equals the old one, so typing in either field dismisses it.
                SetErrorVisibility();
                SetProperty(ref _userName, value);
            }
        }

        public string Password
        {
            get => _password;

            set
            {
                SetErrorVisibility();
                SetProperty(ref _password, value);
            }
        }

        public string ProxyNote
        {
            get => _proxyNote;
            set => SetProperty(ref _proxyNote, value);
        }

        public bool ShouldDisplayError
        {
            get => _shouldDisplayError;

            set
            {
                SetProperty(ref _shouldDisplayError, value);
            }
        }

        /// <summary>
        /// The property is only written when an error is currently shown, so editing a field with
        /// no error on screen does not set it.
        /// </summary>
        private void SetErrorVisibility()
        {
            if (ShouldDisplayError)
                ShouldDisplayError = false;
        }

        public ProxyAuthenticationViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IApplicationSettingsService applicationSettingsService,
            IHttpClientSettings httpClientSettings,
            IRestClient restClient,
            IProfileBasedRestClient profileBasedRestClient,
            ErrorCatcher errorCatcher)
            : base(
                  navigationService,
                  dialogService,
                  analytics,
                  errorCatcher)
        {
            _applicationSettingsService = applicationSettingsService;
            _httpClientSettings = httpClientSettings;
            _restClient = restClient;
            _profileBasedRestClient = profileBasedRestClient;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // The note is built from the proxy address before the base navigation handling runs.
            ProxyNote = $"The Proxy {_httpClientSettings.ProxySettings.Address}, require a username and password";
            base.OnNavigatingTo(parameters);
        }

        private async void Authenticate()
        {
            IsBusy = false;
            
            // Credentials go into application settings before both clients reinitialize their HTTP
            // clients below. Null or empty fields are saved as they are, without any check.
            _applicationSettingsService.ProxyUsername = UserName;
            _applicationSettingsService.ProxyPassword = Password;
            
            _restClient.InitializeHttpClient();
            _profileBasedRestClient.InitializeHttpClient();

            // The popup closes with IsCredentialsAdded set to true, which is the only result this
            // method produces.
            await SetPopupResult(new ProxyAuthenticationResult {IsCredentialsAdded = true});
        }
    }
}

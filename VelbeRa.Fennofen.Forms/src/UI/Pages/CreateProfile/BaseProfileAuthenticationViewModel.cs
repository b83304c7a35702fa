using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Localization;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    /// <summary>
    ///     View Model for ProfileAuthentication page
    /// </summary>
    public abstract class BaseProfileAuthenticationViewModel : BasePopupViewModel
    {
        /// <summary>
        ///     Authenticate Profile Command
        /// </summary>
        public ICommand AuthenticateProfileCommand => new ErrorCommand(AuthenticateProfile, () => !IsBusy);


        /// <summary>
        ///     Error message
        /// </summary>
        private string _errorMessage;

        /// <summary>
        ///     Should Display error label
        /// </summary>
        private bool _shouldDisplayError;

        protected Profile ExistingProfile;
        private readonly INavigationService _navigationService; 
        
        /// <summary>
        ///     Creates a new instance for BaseProfileAuthenticationViewModel
        /// </summary>
        /// <param name="navigationService">the navigation service </param>
        public BaseProfileAuthenticationViewModel(INavigationService navigationService,
            IDialogService dialogService, IAnalytics analytics, ErrorCatcher errorCatcher):base(
            navigationService, dialogService, analytics, errorCatcher)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        ///     Gets or sets the error message.
        /// </summary>
        /// <value>
        ///     The error message.
        /// </value>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
                // The error label is shown exactly when the message is non-empty; clearing the
                // message hides it.
                ShouldDisplayError = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        ///     Should Display error label
        /// </summary>
        /// <value>
        ///     false by default.
        /// </value>
        public bool ShouldDisplayError
        {
            get => _shouldDisplayError;
            set => SetProperty(ref _shouldDisplayError, value);
        }


        /// <summary>
        ///     Authenticate Profile
        /// </summary>
        protected abstract void AuthenticateProfile();


        /// <summary>
        ///     Occurs when [profile authenticated].
        /// </summary>
        /// <param name="profile">The profile.</param>
        protected virtual async void OnProfileAuthenticated(Profile profile)
        {
            ErrorMessage = string.Empty;

            // An existing profile only reloads; a new one goes on to PIN setup.
            if (ExistingProfile != null)
            {
                // Show profile loading page
                var request = new ProfileLoadingRequest
                { RequestType = ProfileLoadingRequestType.LoadProfile, Profile = profile };
                // Not awaited here, unlike the new-profile branch, so navigation may start before
                // the popup stack is cleared.
                _navigationService.ClearPopupStackAsync();
                await NavigateTo<ProfileLoadingViewModel>(request, false);
            }
            else
            {
                // Proceed with selecting a pin
                await _navigationService.ClearPopupStackAsync();
                await NavigateTo<PinSetupViewModel>(new ProfileRequest(profile, ProfileRequestType.NewProfile), false);
            }

            // Reset after navigation, which re-enables AuthenticateProfileCommand since its
            // can-execute checks IsBusy.
            IsBusy = false;
        }
        
        /// <summary>
        ///     Close popup callback
        /// </summary>
        public override void PopupOnClosed(bool withoutSelection = true)
        {
            base.PopupOnClosed(withoutSelection);

            // Closing this popup clears the whole popup stack, not only itself.
            _navigationService.ClearPopupStackAsync();
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // The existing profile is read only on first navigation, so returning to the page
            // keeps the earlier value.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                ExistingProfile = parameters.GetData<Profile>();
            }
        }
    }
}

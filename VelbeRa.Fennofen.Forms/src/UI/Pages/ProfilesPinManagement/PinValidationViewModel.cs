/*
 * Drives a PIN entry screen that checks a typed PIN against the stored PIN of one profile and
 * enforces timed lockouts and profile removal. OnNavigatingTo must run first with a New
 * navigation, because it loads _profile and every other method reads it without a null check. Each
 * time Pin reaches PinLength characters, HandleEnteredPin compares it. A match resets the attempt
 * counters and then either opens profile loading or hands the profile to
 * AdvancedAuthenticationExpiration. A mismatch counts the attempt and may block entry or delete
 * the profile, and each counter or unlock-time change is persisted through _profileService.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Controls;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using static VelbeRa.Fennofen.Core.Config;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement
{
    public class PinValidationViewModel : BasePinViewModel
    {
        #region private fields
        private readonly IProfileService _profileService;
        /// <summary>
        /// Set only in OnNavigatingTo on a New navigation and mutated in place; each change to its
        /// ProfileInfo is followed by a Save so that lockout state survives leaving the screen.
        /// </summary>
        private Core.Entities.Profile _profile;

        private string _pin;
        private bool _isPinEntryFocused;
        private bool _isPinEntryVisible;
        #endregion

        /// <summary>
        /// A correct PIN loads the profile directly only within 23 hours of LastAdvancedLogin.
        /// </summary>
        private readonly TimeSpan _loginTimeoutAdvanced = new TimeSpan(23, 0, 0);

        public ICommand DeleteProfileCommand { get; }

        /// <summary>
        /// Raised with a null sender and null args on each wrong PIN, before the attempt is
        /// counted.
        /// </summary>
        public event EventHandler ScrollToTop;

        public bool IsPinEntryFocused
        {
            get
            {
                return _isPinEntryFocused;
            }
            set
            {
                SetPropertyOnUiThread(ref _isPinEntryFocused, value);
            }
        }

        public bool IsPinEntryVisible
        {
            get
            {
                return _isPinEntryVisible;
            }
            set
            {
                SetPropertyOnUiThread(ref _isPinEntryVisible, value);
            }
        }

        // It sets the value of Pin through FormatPin so that it filters all characters like: space, dash, underscore
        [SuppressMessage("ReSharper", "SpecifyStringComparison", Justification = "ToString does not accept any arguments")]
        public string Pin
        {
            get { return _pin; }
            set
            {
                _pin = FormatPin(value);
                RaisePropertyChanged(nameof(Pin));

                // Typing at least one character hides the previous error.
                if (ShouldDisplayError && _pin.Length > 0)
                {
                    ShouldDisplayError = false;
                }

                // When the user enters PinLength numbers, validate the entered pin.
                if (_pin.Length == PinLength)
                {
                    // HandleEnteredPin is async void, so the setter returns before validation
                    // finishes; the handler later sets Pin to empty, which re-enters this setter
                    // with length 0.
                    HandleEnteredPin(_pin);
                }
            }
        }

        #region constructor
        public PinValidationViewModel(INavigationService navigationService, IDialogService dialogService, IProfileService profileService, IFennofenScheduler scheduler,
            IAnalytics analytics, ErrorCatcher errorCatcher) : 
            base(navigationService, dialogService, scheduler, analytics, errorCatcher)
        {
            _profileService = profileService;

            // The hint text is built from PinLength.
            PinEntryHint = string.Format(AppResources.EnterPin, PinLength);

            // The delete command can always execute.
            DeleteProfileCommand = new CommandAsync(DeleteProfile, () => true);
        }
        #endregion

        public override async void OnNavigatingTo(Prism.Navigation.INavigationParameters parameters)
        {
            // Only a fresh navigation reloads the profile; returning to this page reuses the held
            // _profile but still refreshes the lockout message and entry visibility.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.New)
            {
                var navigationParameters = parameters.GetData<ProfileRequest>();
                
                // Observable.Wait blocks the calling thread until the Get sequence completes and
                // returns its last element, throwing if the sequence errors or is empty.
                _profile = Observable.Wait(_profileService.Get(navigationParameters.Profile.Id));

                Name = _profile.UserInfo.Name;
                Environment = _profile.ApiInfo.ApiUrl;
            }

            // The message is set before the visibility update because that update may await until
            // the unlock time.
            SetLockedProfileErrorMessage();
            await UpdatePinEntryVisibility();
        }

        private async void HandleEnteredPin(string pin)
        {
            var logProperties = OpenTelemetryUtils.GetLogProperties("Pin Input Popup", "User entered a PIN.");

            // The activity is disposed when this async method ends, so it spans the whole check
            // including navigation.
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, parentContext: default, tags: logProperties, links: default, startTime: default, summary: "User interacted with UI.");

            // Plain ordinal string equality against the stored PIN.
            if (_profile.ProfileInfo.Pin == pin)
            {
                await HandleCorrectlyEnteredPin();

                // This check is needed because if profile is saved using Seed method, the LastAdvancedLogin property is null when the user enters a valid PIN
                if (_profile.ProfileInfo.LastAdvancedLogin == null || (_profile.ProfileInfo.LastAdvancedLogin !=null && DateTime.Now <= _profile.ProfileInfo.LastAdvancedLogin + _loginTimeoutAdvanced))
                {
                    // Reached when LastAdvancedLogin is null or not older than 23 hours; e.g. a
                    // last login at 08:00 lets a correct PIN load the profile until 07:00 the next
                    // day.
                    var navigationParameters = new ProfileLoadingRequest
                    {
                        RequestType = ProfileLoadingRequestType.LoadProfile,
                        Profile = _profile
                    };

                    // Popup clearing is started without being awaited before navigation begins.
                    NavigationService.ClearPopupStackAsync();

                    await NavigateTo<ProfileLoadingViewModel>(navigationParameters);
                }
                else
                {
                    AdvancedAuthenticationExpiration(_profile);
                }
            }
            else
            {
                await HandleIncorrectlyEnteredPin();
            }

            // Runs after either outcome, once any awaited navigation or error handling has
            // returned.
            Pin = string.Empty;
        }

        private async Task HandleCorrectlyEnteredPin()
        {
            try
            {
                ErrorMessage = string.Empty;

                bool updated = false;

                // DateTime.MinValue marks entry as not blocked; the profile is saved only if a
                // field actually changed.
                if (_profile.ProfileInfo.PinEntryUnlockTime != DateTime.MinValue)
                {
                    _profile.ProfileInfo.PinEntryUnlockTime = DateTime.MinValue;
                    updated = true;
                }

                if (_profile.ProfileInfo.IncorrectPinAttempts != 0)
                {
                    _profile.ProfileInfo.IncorrectPinAttempts = 0;
                    updated = true;
                }

                if (updated)
                {
                    await _profileService.Save(_profile);
                }
            }
            catch (Exception e)
            {
                // Errors are routed to OnError and swallowed, so HandleEnteredPin still goes on to
                // navigate.
                OnError(e);
            }
        }

        private async Task HandleIncorrectlyEnteredPin()
        {
            try
            {
                ScrollToTop?.Invoke(null, null);

                // Exact equality means the limit count is stored and the next wrong PIN removes
                // the profile; the count never rises above the limit here. Removal is not awaited
                // and passes a message-carrying exception to NavigateBack.
                if (_profile.ProfileInfo.IncorrectPinAttempts == Core.Config.MaxIncorrectPinAttemptsBeforeDeleteProfile)
                {
                    RemoveProfileAndNavigateToProfileList(new Exception(AppResources.ProfileDeletedDueToMaximumIncorrectPinAttempts));
                }
                else
                {
                    _profile.ProfileInfo.IncorrectPinAttempts += 1;

                    await _profileService.Save(_profile);

                    // The message is chosen from the new count before any block starts, so a
                    // block's wording is already visible while entry is hidden.
                    SetErrorMessage();

                    await BlockPinEntryIfNeeded();
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private async Task BlockPinEntryIfNeeded()
        {
            // Only the exact threshold counts trigger a block; counts between the two thresholds
            // just show the plain incorrect-PIN message.
            if (_profile.ProfileInfo.IncorrectPinAttempts == IncorrectPinAttemptsBeforeBlockProfileOne)
            {
                // The keyboard helper may not be registered, so the call is skipped when it is
                // null.
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
                await BlockPinEntryForPeriodInMinutes(1);
            }
            else if (_profile.ProfileInfo.IncorrectPinAttempts == IncorrectPinAttemptsBeforeBlockProfileTwo)
            {
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
                await BlockPinEntryForPeriodInMinutes(5);
            }
        }

        private async Task UpdatePinEntryVisibility()
        {
            // A past unlock time, including the MinValue reset state, enables entry at once.
            if (_profile.ProfileInfo.PinEntryUnlockTime < DateTime.Now)
            {
                IsPinEntryVisible = true;
                IsPinEntryFocused = true;
            }
            else
            {
                // Waits out the remaining block; e.g. an unlock time of 10:04 seen at 10:01 waits
                // about 3 minutes before re-enabling entry.
                await Task.Delay(_profile.ProfileInfo.PinEntryUnlockTime - DateTime.Now);

                await ActivatePinEntry();
            }
        }

        private async Task BlockPinEntryForPeriodInMinutes(int minutes)
        {
            try
            {
                IsPinEntryVisible = false;
                IsPinEntryFocused = false;
                // Clearing Pin re-enters its setter with an empty value.
                Pin = string.Empty;

                // The unlock time is persisted so that reopening the screen during the block
                // resumes the wait through UpdatePinEntryVisibility.
                _profile.ProfileInfo.PinEntryUnlockTime = DateTime.Now.AddMinutes(minutes);

                await _profileService.Save(_profile);

                await Task.Delay(TimeSpan.FromMinutes(minutes));

                // After the in-process wait, the persisted unlock time is cleared and entry is
                // shown again.
                await ActivatePinEntry();
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private async Task ActivatePinEntry()
        {
            try
            {
                // Resetting to MinValue makes later checks in UpdatePinEntryVisibility and
                // SetLockedProfileErrorMessage treat entry as unblocked; the attempt count is left
                // unchanged.
                _profile.ProfileInfo.PinEntryUnlockTime = DateTime.MinValue;

                await _profileService.Save(_profile);

                IsPinEntryVisible = true;
                IsPinEntryFocused = true;
                ErrorMessage = string.Empty;
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private void SetErrorMessage()
        {
            // The default wording is replaced when the count sits exactly on a block threshold.
            ErrorMessage = AppResources.IncorrectPin;

            if (_profile.ProfileInfo.IncorrectPinAttempts == IncorrectPinAttemptsBeforeBlockProfileOne)
            {
                ErrorMessage = AppResources.IncorrectPinProfileBlockedForOneMinute;
            }
            else if (_profile.ProfileInfo.IncorrectPinAttempts == IncorrectPinAttemptsBeforeBlockProfileTwo)
            {
                ErrorMessage = AppResources.IncorrectPinProfileBlockedForFiveMinutes;
            }
        }

        private void SetLockedProfileErrorMessage()
        {
            // Unlike SetErrorMessage this uses ranges, because the count keeps its value after a
            // block ends; the block wording appears only while the unlock time is still in the
            // future.
            if (_profile.ProfileInfo.PinEntryUnlockTime < DateTime.Now)
            {
                ErrorMessage = string.Empty;

                return;
            }

            if (_profile.ProfileInfo.IncorrectPinAttempts >= IncorrectPinAttemptsBeforeBlockProfileOne &&
                _profile.ProfileInfo.IncorrectPinAttempts < IncorrectPinAttemptsBeforeBlockProfileTwo)
            {
                ErrorMessage = AppResources.IncorrectPinProfileBlockedForOneMinute;
            }
            else if (_profile.ProfileInfo.IncorrectPinAttempts >= IncorrectPinAttemptsBeforeBlockProfileTwo)
            {
                ErrorMessage = AppResources.IncorrectPinProfileBlockedForFiveMinutes;
            }
        }

        #region commands

        private async Task DeleteProfile()
        {
            var logProperties = OpenTelemetryUtils.GetLogProperties("Pin Input Popup", "User tapped on delete profile button.");

            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, parentContext: default, tags: logProperties, links: default, startTime: default, summary: "User interacted with UI.");

            // Removal proceeds only when the user confirms.
            var wantToRemove = await DialogService.ShowConfirmAsync(AppResources.ConfirmationTitle, AppResources.ConfirmProfileRemove, AppResources.OK, AppResources.Cancel);

            if (wantToRemove)
            {
                RemoveProfileAndNavigateToProfileList();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Remove runs on the task pool and its result is observed on the dispatcher, where
        /// NavigateBack receives the optional exception, null for a user-confirmed delete; the
        /// subscription is added to Disposables.
        /// </summary>
        private void RemoveProfileAndNavigateToProfileList(Exception exception = null)
        {
            _profileService // remove the profile using ProfileService. This should remove the user folder and all cached files
                .Remove(_profile)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .Subscribe(
                    _ =>
                    {
                        NavigateBack(exception);
                    },
                     OnError)
                .DisposeWith(Disposables);
        }
        #endregion
    }
}

/*
 * Collects a new PIN twice for a profile received through navigation and, once both entries reach
 * the required length, compares them. On a match it stores the PIN on the profile, saves it and
 * moves to the profile loading page. On a mismatch it scrolls up, shows an error and clears both
 * entries. The Pin and RepeatedPin setters re-run this check on every change. OnNavigatingTo has
 * to run first, because it sets the profile the save relies on.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement;

public class PinSetupViewModel : BasePinViewModel
{
    private readonly IProfileService _profileService;

    private string _pin = string.Empty;

    private string _repeatedPin = string.Empty;
    private string _repeatedPinEntryHint;

    private Profile _profile;

    public event EventHandler OnPinCompleted;
    public event EventHandler ScrollToTop;

    public PinSetupViewModel(INavigationService navigationService, IDialogService dialogService, IProfileService profileService, IFennofenScheduler scheduler, IAnalytics analytics, ErrorCatcher errorCatcher) : base(navigationService, dialogService, scheduler, analytics, errorCatcher)
    {
        _profileService = profileService;
        
        PinEntryHint = string.Format(AppResources.SetUpPin, PinLength);
        RepeatedPinEntryHint = string.Format(AppResources.RepeatYourPin, PinLength);
    }

    /// <summary>
    /// Back navigation skips the previous page and always goes to the profiles list.
    /// </summary>
    public override async Task<INavigationResult> NavigateBack(bool refreshBack = false) => await NavigateTo<ProfilesListViewModel>(true);

    public override void OnNavigatingTo(INavigationParameters parameters)
    {
        // The request is expected to carry a profile; the next lines read its nested values
        // without any null check.
        var request = parameters.GetData<ProfileRequest>();

        _profile = request.Profile;
        Name = AppResources.SetPinFor + " " + _profile.UserInfo.Name;
        Environment = _profile.ApiInfo.ApiUrl;
    }

    private void HandleEnteredPins()
    {
        using var activity = OpenTelemetryUtils.FennofenActivitySource
            .StartActivity(ActivityKind.Internal, tags: OpenTelemetryUtils.GetLogProperties("Pin Input Popup", "User entered a PIN.", null, null, null), name: "User interacted with UI.");
        // Both sides were already passed through FormatPin in their setters, so the formatted
        // values are compared.
        if (RepeatedPin != _pin)
        {
            ScrollToTop?.Invoke(null, null);
            
            ErrorMessage = AppResources.PinsAreDifferent;
            // ClearPin assigns through the setters, so TryHandleEnteredPins runs again with the
            // cleared values.
            ClearPin();
            return;
        }

        ErrorMessage = string.Empty;
        // The PIN is set on the in-memory profile before saving, so the saved profile and the
        // loading request carry it.
        _profile.ProfileInfo.Pin = Pin;
        // Saving runs on the task pool, while the continuation and navigation run on the
        // dispatcher; failures go to OnError.
        _profileService.Save(_profile)
            .SubscribeOn(_scheduler.TaskPool)
            .ObserveOn(_scheduler.Dispatcher)
            .Subscribe(async p =>
            {
                ClearPin();

                var profileLoadingRequest = new ProfileLoadingRequest
                {
                    RequestType = ProfileLoadingRequestType.LoadProfile,
                    Profile = _profile
                };
                // The popup stack clear is started but not awaited before navigating.
                NavigationService.ClearPopupStackAsync();
                await NavigateTo<ProfileLoadingViewModel>(profileLoadingRequest);
            }, OnError);
    }

    private void ClearPin()
    {
        RepeatedPin = string.Empty;
        Pin = string.Empty;
    }

    private void TryHandleEnteredPins()
    {
        // With a PinLength of 4, "123" is incomplete, and "1234" raises OnPinCompleted again on
        // each later setter call, including edits to RepeatedPin.
        var isPinComplete = _pin.Length == PinLength;

        if (isPinComplete) OnPinCompleted?.Invoke(null, null);

        if (isPinComplete && _repeatedPin.Length == PinLength)
        {
            HandleEnteredPins();
        }
    }

    public string Pin
    {
        get => _pin;
        set
        {
            _pin = FormatPin(value);
            RaisePropertyChanged(nameof(Pin));
            
            // The raw value, not the formatted one, decides whether the error is hidden.
            SetErrorVisibility(value);
            TryHandleEnteredPins();
        }
    }

    public string RepeatedPin
    {
        get => _repeatedPin;
        set
        {
            _repeatedPin = FormatPin(value);
            RaisePropertyChanged(nameof(RepeatedPin));
            
            SetErrorVisibility(value);
            TryHandleEnteredPins();
        }
    }

    public void SetErrorVisibility(string pin)
    {
        // Only non-empty input hides a shown error, so clearing the entries after a mismatch keeps
        // it visible.
        if (ShouldDisplayError && pin.Length > 0)
        {
            ShouldDisplayError = false;
        }
    }

    public string RepeatedPinEntryHint
    {
        get => _repeatedPinEntryHint;
        set => SetProperty(ref _repeatedPinEntryHint, value);
    }
}

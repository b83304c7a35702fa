/*
 * View model for the profile list page. On navigation it loads profiles from the profile service,
 * newest activity first, and keeps a full list and a filtered copy. Search input arrives through
 * FilteringCommand into a lowercased SearchQuery. A throttled subscription started in OnAppearing
 * then rebuilds FilteredProfiles on the main thread. When an app link was passed in, each
 * assignment of AllProfiles triggers matching of the link against saved profile URLs, which either
 * navigates onward or pre-fills the search. Selecting an entry routes by its subtype: the
 * pseudo-profiles open the creation pages, and any other entry opens PIN validation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Controls.Utils.SizeUtils;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.Data.Models.Profiles;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList.CustomProfiles;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using ErrorCatcher = VelbeRa.Fennofen.Forms.UI.Commands.ErrorCatcher;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList
{
    public class ProfilesListViewModel : NavigationViewModel
    {
        private readonly IProfileService _profileService;
        /// <summary>
        /// The filtered list is what the page shows. The full list below is the source that every
        /// filter pass starts from.
        /// </summary>
        private ObservableCollection<Profile> _filteredProfiles = new ObservableCollection<Profile>();
        private ObservableCollection<Profile> _allProfiles = new ObservableCollection<Profile>();
        /// <summary>
        /// Read only when OnAppearing builds the throttle, so changing ThrottleSeconds affects the
        /// next subscription, not an existing one.
        /// </summary>
        private int _throttleSeconds = 1;
        /// <summary>
        /// Taken from the navigation parameters. While it is non-null, OnPropertyChanged matches it
        /// against every new AllProfiles value.
        /// </summary>
        private IAppLink _appLink;
        private string _errorMessage;
        /// <summary>
        /// SearchString is the text shown in the search field. SearchQuery is the lowercased value
        /// that filtering compares against.
        /// </summary>
        private string _searchString;
        private string _searchQuery;
        private bool _shouldDisplayError = false;
        private bool _isOverlayVisible;
        private bool _hasNoResults;
        private bool _isSearchFieldFocused;
        private bool _isSearchBarVisible;
        private int _columnCount;

        public ICommand SelectProfileCommand { get; }
        public ICommand CreateNewProfileCommand { get; }
        public ICommand FilteringCommand { get; }
        public ICommand ResetButtonCommand { get; }

        public ObservableCollection<Profile> FilteredProfiles
        {
            get => _filteredProfiles;
            set => SetProperty(ref _filteredProfiles, value);
        }
        public ObservableCollection<Profile> AllProfiles
        {
            get => _allProfiles;
            set => SetProperty(ref _allProfiles, value);
        }
        public bool IsOverlayVisible
        {
            get => _isOverlayVisible;
            set => SetProperty(ref _isOverlayVisible, value);
        }
        public bool HasNoResults
        {
            get => _hasNoResults;
            set => SetProperty(ref _hasNoResults, value);
        }
        public bool IsSearchBarVisible
        {
            get => _isSearchBarVisible;
            set => SetProperty(ref _isSearchBarVisible, value);
        }

        public bool IsSearchFieldFocused
        {
            get => _isSearchFieldFocused;
            set => SetProperty(ref _isSearchFieldFocused, value);
        }

        public int ColumnCount
        {
            get => _columnCount;
            set => SetProperty(ref _columnCount, value);
        }

        public string SearchString
        {
            get => _searchString;
            set => SetProperty(ref _searchString, value);
        }

        public string SearchQuery
        {
            get => _searchQuery;
            // Lowercasing here makes matching case-insensitive, because FilterProfiles also
            // lowercases names and URLs; "Demo" is stored as "demo".
            set => SetProperty(ref _searchQuery, value.ToLowerInvariant());
        }

        public int ThrottleSeconds
        {
            get => _throttleSeconds;
            set => SetProperty(ref _throttleSeconds, value);
        }
        
        public ProfilesListViewModel(
            IProfileService profileService,
            INavigationService navigationService, 
            IDialogService dialogService, 
            IAnalytics analytics,
            ErrorCatcher errorCatcher,
            IEventAggregator eventAggregator) : base(navigationService, analytics, errorCatcher, dialogService, eventAggregator)
        {
            _profileService = profileService;
            
            // OnSelectProfile calls SingleClickCommand.ResetLastClick after its navigation
            // completes.
            SelectProfileCommand = new SingleClickCommand<Profile>(OnSelectProfile);
            CreateNewProfileCommand = new Command(OnCreateNewProfile);
            // The argument is either the search field's TextChangedEventArgs or a plain string;
            // FilteringInternal handles both.
            FilteringCommand = MvvmCommand.FromAction(FilteringInternal);
            ResetButtonCommand = new Command(OnResetButtonClicked);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // A ProfileRequest starts PIN setup, but that helper yields at its first await, so the
            // rest of this method still runs first.
            var profileRequest = parameters.GetData<ProfileRequest>();
            if (profileRequest != null)
            {
                NavigateToPinSetup(profileRequest);
            }

            // A true flag keeps the overlay up and skips the refresh entirely. A false flag falls
            // through to the normal path.
            if (parameters["IsNavigatingBetweenPopups"] is bool isNavigatingBetweenPopups)
            {
                IsOverlayVisible = isNavigatingBetweenPopups;
                
                if (isNavigatingBetweenPopups)
                    return;
            }
            
            IsOverlayVisible = false;

            // Reload unless this is a back navigation with no parameters. A plain back press
            // therefore keeps the current list and search.
            if (parameters.GetNavigationMode() != NavigationMode.Back || parameters.Keys.Any())
            {
                RefreshProfiles();
                _appLink = parameters.GetData<IAppLink>();
                ColumnCount = SizeUtils.CalculateColumnCount();

                var exceptionParameter = parameters.GetData<Exception>();
                var profileToken = parameters.GetData<Profile>();
                if (exceptionParameter != null)
                {
                    // The error is shown one second after arrival and marshalled to the main
                    // thread. Its message first passes through ParseExceptionMessage.
                    await Task.Delay(1000);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ErrorCatcher.ShowError(ParseExceptionMessage(exceptionParameter));
                    });
                }
                else if (profileToken != null)
                {
                    // A returned Profile takes the re-authentication route instead of the
                    // permission check.
                    OnProfileTokenExpired(profileToken);
                }
                else if (Device.RuntimePlatform != Device.iOS)
                {
                    // Only non-iOS platforms get the delayed permission check. It runs only when
                    // neither an error nor a profile was passed.
                    Task.Delay(600).ContinueWith(_ => PermissionHelperWrapper.CheckPermission());
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            
            // Emits only after SearchQuery has stayed unchanged for ThrottleSeconds; typing "ab"
            // quickly filters once, one second after the last change. Throttle fires off the UI
            // thread, so filtering is marshalled back. Each appearance adds a new subscription to
            // Disposables.
            OnChanged(nameof(SearchQuery))
                .Throttle(TimeSpan.FromSeconds(ThrottleSeconds))
                .Subscribe(_ => Device.BeginInvokeOnMainThread(FilterProfiles))
                .DisposeWith(Disposables);
        }

        private void OnResetButtonClicked(object obj)
        {
            using System.Diagnostics.Activity activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal, tags: OpenTelemetryUtils.GetLogProperties("Profiles List Page", "User tapped on reset button."), name: "User interacted with UI.");
            // Only the displayed text is reset here. SearchQuery changes only through
            // FilteringCommand or the app-link branch below.
            SearchString = string.Empty;
            IsSearchFieldFocused = true;
            HasNoResults = false;
        }
        
        /// <summary>
        /// Runs for every property change but acts only when AllProfiles was replaced and an app
        /// link is present. _appLink is not cleared here, so each later reload repeats the
        /// matching.
        /// </summary>
        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (_appLink == null || args.PropertyName.Equals(nameof(AllProfiles)) == false)
                return;

            var existingProfiles = ExistingProfiles();
            switch (existingProfiles.Count)
            {
                // No saved profile matches the link, so the link is passed on to URL validation.
                case 0:
                    await NavigateTo<ProfileUrlValidationViewModel>(_appLink);
                    break;
                // Exactly one match opens PIN validation for that profile directly.
                case 1:
                    var profile = existingProfiles.First();

                    await NavigateTo<PinValidationViewModel>(new ProfileRequest(profile, ProfileRequestType.ExistingProfile));
                    break;
                default:
                    // Several matches: the first match's URL becomes the query, which narrows the
                    // list through the throttled filter. ExistingProfiles is recomputed on each
                    // call.
                    SearchQuery = ExistingProfiles().First().ApiInfo.ApiUrl;
                    SearchString = ExistingProfiles().First().ApiInfo.ApiUrl;
                    break;
            }
        }

        #region Privates
        
        /// <summary>
        /// Profiles without ProfileInfo get a null sort key, which the default comparer ranks below
        /// any value, so they come last. Each call adds another subscription to Disposables.
        /// </summary>
        private void RefreshProfiles()
        {
            _profileService.GetAll()
                .Select(p => p.OrderByDescending(prof => prof.ProfileInfo?.LastActiveTime))
                .Subscribe(OnProfilesReceived, OnError)
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Both collections are built from the same ordered sequence, which is enumerated once per
        /// copy. AllProfiles is assigned last because its change notification drives the app-link
        /// matching.
        /// </summary>
        private void OnProfilesReceived(IOrderedEnumerable<Profile> profiles)
        {
            FilteredProfiles = profiles.ToObservableCollection();
            AllProfiles = profiles.ToObservableCollection();
            // With no profiles the search bar is hidden, which also keeps FilterProfiles from
            // reporting no results.
            IsSearchBarVisible = AllProfiles.Count > 0;

            // Reapplies an active search so a reload does not discard the user's filter.
            if (string.IsNullOrWhiteSpace(SearchQuery) == false)
            {
                FilterProfiles();
            }
        }

        private void OnError(Exception ex)
        {
            Analytics.Exception(ex);
            ErrorCatcher.ShowError(ex.Message);
        }

        /// <summary>
        /// The incoming request is rebuilt as a NewProfile request, whatever its original type.
        /// </summary>
        private async void NavigateToPinSetup(ProfileRequest profileRequest)
        {
            await Task.Delay(10);
            await NavigateTo<PinSetupViewModel>(new ProfileRequest(profileRequest.Profile, ProfileRequestType.NewProfile));
        }
        
        private async void OnCreateNewProfile()
        {
            using System.Diagnostics.Activity _ = OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal, tags: OpenTelemetryUtils.GetLogProperties("Profiles List Page", "User tapped on create new profile."), name: "User interacted with UI.");
            // The overlay stays up until OnNavigatedTo clears it, unless that navigation reports a
            // popup transition.
            IsOverlayVisible = true;
            await NavigateTo<CreateNewProfileViewModel>();
        }

        private async void OnProfileTokenExpired(Profile profile)
        {
            // Manual profiles go to manual authentication. Every other type restarts through
            // profile creation, and the profile is passed along.
            var nextPage = profile.ProfileType == ProfileType.Manual
                ? typeof(ManualProfileAuthenticationViewModel)
                : typeof(CreateNewProfileViewModel);

            await NavigateTo(nextPage, profile);
        }

        private async void OnSelectProfile(Profile profile)
        {
            using System.Diagnostics.Activity _ = OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal, tags: OpenTelemetryUtils.GetLogProperties("Profiles List Page", "User selected a profile."), name: "User interacted with UI.");

            switch (profile)
            {
                // The two pseudo-profiles open creation flows without a request. Every other
                // Profile is treated as a saved profile.
                case ScanABarcode _:
                    await NavigateTo<CreateNewProfileViewModel>();
                    break;
                case CustomLogin _:
                    await NavigateTo<ProfileUrlValidationViewModel>();
                    break;
                default:
                    await NavigateTo<PinValidationViewModel>(new ProfileRequest(profile, ProfileRequestType.ExistingProfile));
                    break;
            }
            
            SingleClickCommand.ResetLastClick();
        }
        
        private string ParseExceptionMessage(Exception exception)
        {
            var message = exception.Message;
            // Only these known messages are shown verbatim; the last is compared as a fixed
            // literal, not a resource. Any other message is replaced by the generic login error.
            if (message == LocalizationResources.AppResources.ProfileDeletedDueToMaximumIncorrectPinAttempts ||
                message == LocalizationResources.AppResources.QRCodeExpiredErrorMessage ||
                message == LocalizationResources.AppResources.AppLinkExpiredErrorMessage ||
                message == LocalizationResources.AppResources.LoginUnsuccessful ||
                message == "Mobile module is disabled in license.")
            {
                return message;
            }

            return LocalizationResources.AppResources.LoginErrorMessage;
        }
        
        private void FilteringInternal(object arg)
        {
            using System.Diagnostics.Activity activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal, tags: OpenTelemetryUtils.GetLogProperties("Profiles List Page", "User searched for a profile."), name: "User interacted with UI.");

            // Arguments of any other type are ignored and leave SearchQuery unchanged.
            switch (arg)
            {
                case TextChangedEventArgs textChangedEventArgs:
                    SearchQuery = textChangedEventArgs.NewTextValue;
                    break;
                case string query:
                    SearchQuery = query;
                    break;
            }
        }

        private void FilterProfiles()
        {
            // A profile matches when its lowercased name or API URL contains the query; "ann"
            // matches the name "Anna". An empty query matches every profile, because Contains of
            // an empty string is true.
            FilteredProfiles = AllProfiles.Where(x =>
                x.UserInfo.Name.ToLowerInvariant().Contains(SearchQuery) ||
                x.ApiInfo.ApiUrl.ToLowerInvariant().Contains(SearchQuery)).ToObservableCollection();
            
            // No-results is reported only when the search bar is visible, so an empty profile
            // store does not show it.
            HasNoResults = FilteredProfiles.Count == 0 && IsSearchBarVisible;
        }
        
        private List<Profile> ExistingProfiles()
        {
            var existingProfiles = new List<Profile>();
            foreach (var profile in AllProfiles)
            {
                var profileUrl = profile.ApiInfo.ApiUrl.Split(new[] { "://" }, StringSplitOptions.None);
                
                if (_appLink.Uri.AbsoluteUri.Contains(profileUrl[1]))
                {
                    existingProfiles.Add(profile);
                }
            }

            return existingProfiles;
        }
        #endregion
    }
}

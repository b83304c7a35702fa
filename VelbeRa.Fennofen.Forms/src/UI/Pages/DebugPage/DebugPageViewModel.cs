using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;
using LocalizationResources;
using Prism.DryIoc;
using Prism.Navigation;
using Prism.Services;
using VelbeRa.Controls.Extensions;
using VelbeRa.Controls.Localization;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Storage;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Localization;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.TestPages;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.DebugPage
{
    /// <summary>
    ///     The view model associated with the DebugPage view.
    /// </summary>
    public class DebugPageViewModel : BasePopupViewModel
    {
        private readonly IEventStorage _eventStorage;
        private readonly IProfileService _profileService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        
        private string _proxyAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugPageViewModel" /> class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="analytics">The analytics component.</param>
        /// <param name="eventStorage">EventStorage required for accessing archived events - sqlite</param>
        public DebugPageViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            IEventStorage eventStorage, IProfileService profileService, IPageDialogService pageDialogService, IApplicationSettingsService applicationSettingsService, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _eventStorage = eventStorage;
            _profileService = profileService;
            _pageDialogService = pageDialogService;
            _applicationSettingsService = applicationSettingsService;

            SetItemsPerPageCommand = new Command(SetItemsPerPage); 
            GetActiveObjectsPerTypeCommand = new Command(GetActiveObjectsPerType); 
        }

        /// <summary>
        /// Gets or sets the proxy address.
        /// </summary>
        /// <value>
        /// The proxy address.
        /// </value>
        public string ProxyAddress
        {
            get => _proxyAddress;
            set => SetProperty(ref _proxyAddress, value);
        }

        /// <summary>
        /// Gets or sets the get active objects per type command.
        /// </summary>
        /// <value>
        /// The get active objects per type command.
        /// </value>
        public ICommand GetActiveObjectsPerTypeCommand { get; set; }

        /// <summary>
        /// Gets or sets the set items per page command.
        /// </summary>
        /// <value>
        /// The set items per page command.
        /// </value>
        public ICommand SetItemsPerPageCommand { get; set; }

        /// <summary>
        /// Gets or sets the open test popup command.
        /// </summary>
        /// <value>
        /// The open test popup command.
        /// </value>
        public ICommand OpenTestPopup { get; set; }

        /// <summary>
        ///     Gets the reset command.
        /// </summary>
        /// <value>
        ///     The reset command.
        /// </value>
        public ICommand ResetForUiTests => new ErrorCommand(() => Reset());

        /// <summary>
        ///     Gets the RunUiTestsCommand.
        /// </summary>
        /// <value>
        ///     The run UI tests command.
        /// </value>
        public ICommand RunUiTestsCommand => MvvmCommand.FromAction(async () => await NavigateTo<FieldListUiTestPageViewModel>(false));

        private FormattedString _lastEvents;
        /// <summary>
        /// Gets or sets the last 300 events.
        /// </summary>
        /// <value>
        /// The last events.
        /// </value>
        public FormattedString LastEvents
        {
            get => _lastEvents;
            set => SetProperty(ref _lastEvents, value);
        }

        private bool _isStartAnalyticsEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is start analytics enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is start analytics enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsStartAnalyticsEnabled
        {
            get => _isStartAnalyticsEnabled;
            set => SetPropertyOnUiThread(ref _isStartAnalyticsEnabled, value);
        }

        private bool _isStopAnalyticsEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is stop analytics enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is stop analytics enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsStopAnalyticsEnabled
        {
            get => _isStopAnalyticsEnabled;
            set => SetProperty(ref _isStopAnalyticsEnabled, value);
        }

        private bool _isInitialised;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialised.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialised; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialised
        {
            get => _isInitialised;
            set => SetPropertyOnUiThread(ref _isInitialised, value);
        }

        private IEnumerable<string> _activeObjectsPerType;
        /// <summary>
        /// Gets or sets the active objects per type.
        /// </summary>
        /// <value>
        /// The active objects per type.
        /// </value>
        public IEnumerable<string> ActiveObjectsPerType
        {
            get => _activeObjectsPerType;
            set
            {
                SetProperty(ref _activeObjectsPerType, value);
                // ShouldShowActiveObjectsPerType is derived from this list, so it must be
                // re-raised whenever the list changes.
                RaisePropertyChanged(nameof(ShouldShowActiveObjectsPerType));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [should show active objects per type].
        /// </summary>
        /// <value>
        /// <c>true</c> if [should show active objects per type]; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldShowActiveObjectsPerType => _activeObjectsPerType != null && _activeObjectsPerType.Any();

        private bool _isOptimizedForOnline = true;
        /// <summary>
        /// Gets or sets a value indicating whether [is optimized for online].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is optimized for online]; otherwise, <c>false</c>.
        /// </value>
        public bool IsOptimizedForOnline
        {
            get => _applicationSettingsService.OptimizeForOnline;
            set
            {
                // Compares against the cached field, not the settings value the getter reads, so
                // the field must be synced from settings on navigation or a toggle could be
                // ignored or repeated.
                if (_isOptimizedForOnline != value)
                {
                    _applicationSettingsService.OptimizeForOnline = value;
                    RaisePropertyChanged();

                    _isOptimizedForOnline = value;

                    // Not awaited, so the alert shows while the setter returns and ItemsPerPage is
                    // refreshed right after.
                    ShowOptimizationChangedNotification(); 
                    // Switching online optimization can change the stored items-per-page value, so
                    // the editor is reloaded from settings here.
                    ItemsPerPage = _applicationSettingsService.NumberOfItemsPerPage; 
                }
            }
        }

        /// <summary>
        /// Resets the application state.
        /// </summary>
        public async void Reset()
        {
            // Only an active current profile is deactivated before all profiles are removed.
            if (_profileService.CurrentProfile != null && _profileService.CurrentProfile.IsActive)
                await _profileService.DeactivateCurrentProfile();

            // Forces a fixed UK locale, language, time zone and resource culture so UI tests start
            // from a known state.
            LanguageHelper.ChangeLocale("en-GB");
            LanguageHelper.ChangeLanguage("en-GB");
            LanguageHelper.ChangeTimeZone("Europe/London");
            AppResources.Culture = new CultureInfo("en-GB");

            await _profileService.RemoveAllProfiles();
            // Profiles are removed before navigating so the profiles list opens empty.
            await NavigateTo<ProfilesListViewModel>(true);
        }

        private int _itemsPerPage;
        /// <summary>
        /// Gets or sets the items per page.
        /// </summary>
        /// <value>
        /// The items per page.
        /// </value>
        public int ItemsPerPage
        {
            get => _itemsPerPage;
            set => SetProperty(ref _itemsPerPage, value);
        }

        /// <summary>
        /// Shows the optimization changed notification.
        /// </summary>
        public async Task ShowOptimizationChangedNotification()
        {
            await _pageDialogService.DisplayAlertAsync("Online Optimization Changed", "Please restart the app to take effect.", "OK");
        }

        /// <summary>
        /// Gets or sets the user tags.
        /// </summary>
        /// <value>
        /// The user tags.
        /// </value>
        public string UserTags
        {
            get => PersistentAppContext.EventLabel;
            set
            {
                PersistentAppContext.SetEventLabel(value);
                RaisePropertyChanged(nameof(UserTags));
            }
        }

        /// <summary>
        /// Gets the current profile.
        /// </summary>
        /// <value>
        /// The current profile.
        /// </value>
        public Profile CurrentProfile => _profileService.CurrentProfile;

        /// <summary>
        /// Gets the refresh events command.
        /// </summary>
        /// <value>
        /// The refresh events command.
        /// </value>
        public ICommand RefreshEventsCommand => new ErrorCommandAsync(CreateLastEvents);

        /// <summary>
        /// Gets the output events command.
        /// </summary>
        /// <value>
        /// The output events command.
        /// </value>
        public ICommand StartOutputEventsCommand => AsyncMvvmCommand.FromTask(OutputEvents);

        /// <summary>
        /// Gets the start export events command.
        /// </summary>
        /// <value>
        /// The start export events command.
        /// </value>
        public ICommand StartExportEventsCommand => MvvmCommand.FromAction(async (a) =>
        {
            await PersistentAppContext.SetWriteLogs(true);
            IsStartAnalyticsEnabled = false;
            IsStopAnalyticsEnabled = true;
            // The command properties return new instances on each read, so raising both makes
            // bindings fetch fresh commands.
            RaisePropertyChanged(nameof(StartExportEventsCommand));
            RaisePropertyChanged(nameof(StopExportEventsCommand));
            await _pageDialogService.DisplayAlertAsync("Diagnostics started", "Please restart the app to take effect.", "OK");
        });

        /// <summary>
        /// Gets the stop export events command.
        /// </summary>
        /// <value>
        /// The stop export events command.
        /// </value>
        public ICommand StopExportEventsCommand => MvvmCommand.FromAction(async (a) =>
        {
            await PersistentAppContext.SetWriteLogs(false);
            IsStartAnalyticsEnabled = true;
            IsStopAnalyticsEnabled = false;
            RaisePropertyChanged(nameof(StartExportEventsCommand));
            RaisePropertyChanged(nameof(StopExportEventsCommand));
            await _pageDialogService.DisplayAlertAsync("Diagnostics stopped", "Please restart the app to take effect.", "OK");
        });

        /// <summary>
        /// Gets the reset access token command.
        /// </summary>
        /// <value>
        /// The reset token command.
        /// </value>
        public ICommand ResetTokenCommand => new Command(() =>
        {
            // The subscription is tied to Disposables so it ends when the view model is disposed.
            _profileService.ResetTokenForActiveProfile().Subscribe(profile =>
            {
                // we don't need to do anything with response
            }).DisposeWith(Disposables);
        });


        /// <summary>
        /// Gets the mock token expiration command.
        /// </summary>
        /// <value>
        /// The mock token expiration command.
        /// </value>
        public ICommand MockTokenExpirationCommand => new Command(() =>
        {
            if (_profileService.CurrentProfile == null)
            {
                // Without a current profile there is nothing to expire, so an error is shown and
                // no expiry is faked.
                DialogService.ShowErrorAsync("Please login to some profile first.", string.Empty);
                return;
            }

            OnTokenExpired(_profileService.CurrentProfile);
        });

        /// <summary>
        /// Gets the active objects per type.
        /// </summary>
        public void GetActiveObjectsPerType()
        {
            var activeObjectsPerType = ReferenceCounter.GetActiveObjectsCount();
            ActiveObjectsPerType = activeObjectsPerType.Select(x => x.Key + " active objects: " + x.Value); 
        }

        /// <summary>
        /// Generates the last 300 events from Database.
        /// </summary>
        public async Task CreateLastEvents()
        {
            IsBusy = true;
            // The delay is awaited with a continuation off the UI thread, so building the spans
            // does not block the page.
            await Task.Delay(100).ContinueOnBackgroundThread();
            FormattedString sf = new FormattedString();
            List<Fennofen.Core.Analytics.Data.EventLog> events = await _eventStorage.GetLogs(300);
            int pos = 0;
            // Index of the last event; the final event has no following entry and is compared with
            // itself, so it shows no arrow.
            int end = events.Count - 1;
            foreach (Fennofen.Core.Analytics.Data.EventLog item in events)
            {
                if (item.IsException)
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.Crimson });
                    // Memory is compared with the next event in the returned list, so the arrow
                    // shows the change between this event and the following entry.
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.Crimson, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.Crimson));
                    }
                    sf.Spans.Add(new Span { Text = "Error: " + item.Message + "\n", TextColor = Color.Crimson });
                }
                else if (item.Message.EndsWith("showed"))
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.DarkOliveGreen });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.DarkOliveGreen, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.DarkOliveGreen));
                    }
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.DarkOliveGreen });
                }
                else if (item.EventDuration > 0)
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.DarkSlateGray });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.DarkSlateGray, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    sf.Spans.Add(GetTimeColor(item.EventDuration, Color.DarkSlateGray));
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.DarkSlateGray });
                }
                else
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.Black });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.Black, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.Black));
                    }
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.Black });
                }
                pos++;
            }
            // Spans were built on a background thread; the bound property and busy flag are set on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                LastEvents = sf;
                IsBusy = false;
            });
        }

        /// <summary>
        /// Outputs the events.
        /// </summary>
        public async Task OutputEvents()
        {
            // Builds the same spans as CreateLastEvents but never assigns them, so only IsBusy
            // changes visibly.
            IsBusy = true;
            await Task.Delay(100).ContinueOnBackgroundThread();
            FormattedString sf = new FormattedString();
            List<Fennofen.Core.Analytics.Data.EventLog> events = await _eventStorage.GetLogs(300);
            int pos = 0;
            int end = events.Count - 1;
            foreach (Fennofen.Core.Analytics.Data.EventLog item in events)
            {
                if (item.IsException)
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.Crimson });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.Crimson, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.Crimson));
                    }
                    sf.Spans.Add(new Span { Text = "Error: " + item.Message + "\n", TextColor = Color.Crimson });
                }
                else if (item.Message.EndsWith("showed"))
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.DarkOliveGreen });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.DarkOliveGreen, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.DarkOliveGreen));
                    }
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.DarkOliveGreen });
                }
                else if (item.EventDuration > 0)
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.DarkSlateGray });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.DarkSlateGray, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    sf.Spans.Add(GetTimeColor(item.EventDuration, Color.DarkSlateGray));
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.DarkSlateGray });
                }
                else
                {
                    sf.Spans.Add(new Span { Text = "[" + item.EventLocalTimeStamp.ToString("T") + "]", TextColor = Color.Black });
                    sf.Spans.Add(GetMemoryColor(item.AppMemory, Color.Black, pos < end ? events[pos + 1].AppMemory : item.AppMemory));
                    if (item.EventDuration > 0)
                    {
                        sf.Spans.Add(GetTimeColor(item.EventDuration, Color.Black));
                    }
                    sf.Spans.Add(new Span { Text = item.Message + "\n", TextColor = Color.Black });
                }
                pos++;
            }
            // Set from the background continuation, unlike CreateLastEvents which marshals this to
            // the main thread.
            IsBusy = false;
        }

        private Span GetTimeColor(double time, Color defaultColor)
        {
            var color = defaultColor;
            // Thresholds in milliseconds, checked from highest down: e.g. 1200 is crimson, 400
            // dark orange, 60 dark blue, 50 or less keeps the entry's own colour.
            if (time > 1000)
                color = Color.Crimson;
            else if (time > 500)
                color = Color.DarkRed;
            else if (time > 300)
                color = Color.DarkOrange;
            else if (time > 100)
                color = Color.DarkGoldenrod;
            else if (time > 50)
                color = Color.DarkBlue;

            return new Span { Text = "[" + time.ToString(CultureInfo.InvariantCulture) + " ms.]", TextColor = color };
        }

        private Span GetMemoryColor(double memory, Color defaultColor, double prevMemory)
        {
            var color = defaultColor;
            var info = "";
            // Up arrow when this value exceeds the compared one, down when lower, none when equal,
            // e.g. 120 against 110 shows "[▲120 MB]".
            if (memory > prevMemory)
            {
                info = "▲";
            }
            else if (memory < prevMemory)
            {
                info = "▼";
            }
            return new Span { Text = "[" + info + memory.ToString(CultureInfo.InvariantCulture) + " MB]", TextColor = color };
        }

        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsStartAnalyticsEnabled = !PersistentAppContext.WriteLogs;
            IsStopAnalyticsEnabled = !IsStartAnalyticsEnabled;
            // Syncs the cached flag with stored settings so the setter's change check compares
            // against the real current value.
            _isOptimizedForOnline = _applicationSettingsService.OptimizeForOnline; 
            ItemsPerPage = _applicationSettingsService.NumberOfItemsPerPage; 
            // Runs on a worker thread; CreateLastEvents hands its result back to the main thread
            // itself.
            Task.Run(CreateLastEvents);
            Task.Run(async () =>
            {
                // IsInitialised turns true five seconds after navigation, whether or not the event
                // list has finished loading.
                await Task.Delay(5000);
                IsInitialised = true;
            });
        }
        
        private void SetItemsPerPage()
        {
            _applicationSettingsService.NumberOfItemsPerPage = ItemsPerPage;
            // Not awaited; the stored value is saved before the alert appears.
            ShowOptimizationChangedNotification(); 
        }
    }
}

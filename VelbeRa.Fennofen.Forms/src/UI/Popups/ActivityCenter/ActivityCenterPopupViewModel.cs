/*
 * Backs an activity center popup that merges notifications, alert messages and synchronization
 * jobs into one list of MessageToDisplay entries, with tabs that filter that list. On a new
 * navigation, InitializeAsync loads the maintenance banner and the notifications, then Initialize
 * takes the jobs and alert messages and builds the all tab. OnAppearing subscribes to server
 * status, new message and job status events, and OnDisappearing removes those subscriptions and
 * publishes NotificationsReadEvent. Each event handler rebuilds MessagesToDisplay from the shared
 * Jobs, AlertMessages and Notifications through ActivateTab or ActivateAllTab. The acknowledge-all
 * action clears the message history and the session's jobs, then empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Notification;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.MaintenanceService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.NotificationsAlertService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Events;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Builders;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Enums;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter
{
    public class ActivityCenterPopupViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Hex colors for the network status indicator, which is set by UpdateNetworkStatusIcon.
        /// </summary>
        private const string RED_COLOR = "#de090e";
        private const string GREEN_COLOR = "#00df1a";

        /// <summary>
        /// Entries for the notification actions picker. OnAppearing adds the entry with Id 1
        /// (acknowledge all), and OpenNotificationActionsPopup refreshes its clickability before
        /// showing the picker.
        /// </summary>
        private readonly List<PickerValueModelCore> _actionTypes = new List<PickerValueModelCore>();

        private readonly IJobManager _jobManager;
        private readonly INetworkStateService _networkStateService;
        private readonly IProfileService _profileService;
        private readonly IMessagingService _messagingService;
        private readonly IMaintenanceService _maintenanceService;
        private readonly INotificationsAlertService _notificationsAlertService;
        private readonly IItemService _itemService;
        private readonly IFeatureChecker _featureChecker;
        private readonly IPopUpSelectionBuilder _popUpSelectionBuilder;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Subscription to job status changes. It is created in OnAppearing and disposed in
        /// OnDisappearing, so OnDisappearing relies on OnAppearing having run first.
        /// </summary>
        private IDisposable _onStatusChanged;
        /// <summary>
        /// Maintenance data passed in navigation parameters. When it is non-null, the banner is
        /// shown and OnAppearing marks it as already shown.
        /// </summary>
        private MaintenanceModel _model;
        private Color _networkStatusColor;
        private List<JobInfo> _jobs = new List<JobInfo>();
        private ObservableCollection<MessageToDisplay> _messagesToDisplay = new ObservableCollection<MessageToDisplay>();
        private List<AlertMessage> _alertMessages = new List<AlertMessage>();
        private bool _isPullToRefreshEnabled;
        private bool _isRefreshing;
        private TabItem _currentTab;
        private ObservableCollection<TabItem> _tabItems = new ObservableCollection<TabItem>();
        private List<NotificationModel> _notifications = new List<NotificationModel>();
        private bool _isNetworkConnected;
        private bool _isMaintenanceMessageVisible;
        private string _maintenanceMessageDescription;
        private Color _borderColor = Color.Transparent;

        public ICommand OnTabSwitchCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand MessageTappedCommand { get; }
        
        public ICommand OpenNotificationActionsPopupCommand { get; }
        
        public ActivityCenterPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IJobManager jobManager,
            INetworkStateService networkStateService,
            IProfileService profileService,
            IMessagingService messagingService,
            IMaintenanceService maintenanceService,
            IFeatureChecker featureChecker,
            INotificationsAlertService notificationsAlertService,
            IItemService itemService,
            IPopUpSelectionBuilder popUpSelectionBuilder,
            IEventAggregator eventAggregator,
            ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _jobManager = jobManager;
            _networkStateService = networkStateService;
            _profileService = profileService;
            _messagingService = messagingService;
            _maintenanceService = maintenanceService;
            _notificationsAlertService = notificationsAlertService;
            _itemService = itemService;
            _featureChecker = featureChecker;
            _popUpSelectionBuilder = popUpSelectionBuilder;
            _eventAggregator = eventAggregator;
            
            OnTabSwitchCommand = new ErrorCommand<TabItem>(OnTabSwitch);
            // The lambda passed last clears IsRefreshing, which PullToRefresh sets to true to show
            // the spinner.
            RefreshCommand = new SingleClickCommandAsync(PullToRefresh, true, null, () => IsRefreshing = false);
            MessageTappedCommand = new SingleClickCommandAsync<MessageToDisplay>(OnAlertClick);
            OpenNotificationActionsPopupCommand = new SingleClickCommandAsync(OpenNotificationActionsPopup);
        }

        /// <summary>
        /// Shows the profile's API URL without its scheme or trailing slashes; FormatUrl does the
        /// trimming.
        /// </summary>
        public string InstallationName => FormatUrl(_profileService.CurrentProfile.ApiInfo.ApiUrl);

        /// <summary>
        /// Derived from MessagesToDisplay, so the MessagesToDisplay setter raises this property
        /// too. Every tab rebuild assigns a new collection, which keeps the counter current.
        /// </summary>
        public string TabItemsCounter => MessagesToDisplay.Count.ToString();

        /// <summary>
        /// Empty while connected, so the offline label only has text when the server is
        /// unreachable.
        /// </summary>
        public string StatusOfflineDescription => !IsNetworkConnected ? AppResources.StatusOffline : string.Empty;

        /// <summary>
        /// A snapshot taken from the job manager in Initialize and again after acknowledge-all. Job
        /// status events rebuild the current tab from this list without fetching it again.
        /// </summary>
        private List<JobInfo> Jobs
        {
            get => _jobs;
            set => SetProperty(ref _jobs, value);
        }

        public ObservableCollection<MessageToDisplay> MessagesToDisplay
        {
            get => _messagesToDisplay;
            set
            {
                SetProperty(ref _messagesToDisplay, value);
                // TabItemsCounter is computed from the collection, so it must be raised after the
                // collection is replaced.
                RaisePropertyChanged(nameof(TabItemsCounter));
            }
        }

        public Color NetworkStatusColor
        {
            get => _networkStatusColor;
            set => SetProperty(ref _networkStatusColor, value);
        }

        public List<AlertMessage> AlertMessages
        {
            get => _alertMessages;
            set => SetProperty(ref _alertMessages, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => _isPullToRefreshEnabled;
            set => SetProperty(ref _isPullToRefreshEnabled, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public TabItem CurrentTab
        {
            get => _currentTab;
            set => SetProperty(ref _currentTab, value);
        }

        public ObservableCollection<TabItem> TabItems
        {
            get => _tabItems;
            set => SetProperty(ref _tabItems, value);
        }
        
        public List<NotificationModel> Notifications
        {
            get => _notifications;
            set => SetProperty(ref _notifications, value);
        }

        public bool IsNetworkConnected
        {
            get => _isNetworkConnected;
            set
            {
                SetProperty(ref _isNetworkConnected, value);
                // StatusOfflineDescription depends on this flag and would otherwise show a stale
                // value.
                RaisePropertyChanged(nameof(StatusOfflineDescription));
            }
        }
        
        public bool IsMaintenanceMessageVisible
        {
            get => _isMaintenanceMessageVisible;
            set => SetProperty(ref _isMaintenanceMessageVisible, value);
        }
        
        public string MaintenanceMessageDescription
        {
            get => _maintenanceMessageDescription;
            set => SetProperty(ref _maintenanceMessageDescription, value);
        }

        public Color BorderColor
        {
            get => _borderColor;
            set => SetProperty(ref _borderColor, value);
        }
        
        /// <summary>
        /// Event subscriptions made here are paired with the removals in OnDisappearing. The job
        /// status callback reads CurrentTab when each event fires, not when it subscribes.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            _networkStateService.ServerStatusChanged += OnNetworkStatusChanged;
            _messagingService.NewMessageReceived += OnNewMessageReceived;
            _onStatusChanged = _jobManager.JobStatusChanged.SafeSubscribe(x => ActivateTab(CurrentTab.TabType),ErrorCatcher);
            // Only marks the maintenance message as shown when a model was received through
            // navigation.
            if (_model != null)
            {
                _maintenanceService.SetIsAlreadyShown();
            }
            UpdateNetworkStatusIcon();
            // Id 1 is the only id that OpenNotificationActionsPopup updates. Clickability is taken
            // from the current connectivity here and refreshed each time the picker opens.
            _actionTypes.Add(new PickerValueModelCore { Id = 1, Value = AppResources.AcknowledgeAll, IsActionClickable = _networkStateService.IsNetworkConnectedAndServerReachable() });
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await base.InitializeAsync(parameters);
            var mode = parameters.GetNavigationMode();
             
            await ErrorCatcher.WrapAsync(async () =>
            {
                // Loading happens only on a New navigation. Coming back to the popup by another
                // mode keeps the data it already holds.
                if (mode == NavigationMode.New)
                {
                    _model = parameters?.GetData<MaintenanceModel>();
                    IsMaintenanceMessageVisible = _model != null;
                    MaintenanceMessageDescription = _model?.Message;
                    // Notifications are fetched only when the feature is enabled, and they are
                    // marked as read as soon as they are loaded.
                    if (_featureChecker.IsEnabled(Features.NOTIFICATIONS))
                    {
                        var notifications = await _notificationsAlertService.GetNotifications();
                        Notifications = notifications;
                        _notificationsAlertService.MarkAllNotificationsAsRead();
                    }
                    // Runs after Notifications is set so that the first all-tab build includes the
                    // notifications.
                    Initialize();
                }
            });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _networkStateService.ServerStatusChanged -= OnNetworkStatusChanged;
            _messagingService.NewMessageReceived -= OnNewMessageReceived;
            _onStatusChanged.Dispose();
            // Tells other subscribers that notifications were read when the popup closes.
            _eventAggregator.GetEvent<NotificationsReadEvent>().Publish();
        }

        private void Initialize()
        {
            Jobs = _jobManager.GetAllJobs();
            AlertMessages = _messagingService.GetAllMessages();
            // Null if TabItems has no tab of the AllNotifications type.
            CurrentTab = TabItems.FirstOrDefault(p => p.TabType == TabTypes.AllNotifications);
            ActivateAllTab();
        }

        /// <summary>
        /// Picks the destination by case order. For example, Item null, empty list id and ItemId 0
        /// does nothing. Item null with a list id opens the list page, even if ItemId is positive.
        /// Item null with no list id and ItemId 5 loads item 5 from the server, but only when it is
        /// reachable, and otherwise does nothing. A set Item opens its details directly.
        /// </summary>
        private async Task OnAlertClick(MessageToDisplay alert)
        {
            using (var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", parameters: OpenTelemetryUtils.GetLogProperties("Activity Center Popup", $"User tapped on alert with title '{alert.DisplayTitle}'.")))
            {
                switch (alert.Item)
                {
                    // Entries built from notifications carry only ItemId, so they reach the server
                    // lookup case below; alert messages carry Item and FennofenListId.
                    case null when string.IsNullOrEmpty(alert.FennofenListId) && alert.ItemId <= 0:
                        break;
                    case null when !string.IsNullOrEmpty(alert.FennofenListId):
                        await NavigateTo<ListPageViewModel>(alert.FennofenListId);
                        break;
                    case null:
                        if (_networkStateService.IsNetworkConnectedAndServerReachable())
                        {
                            var item = await _itemService.GetByServerId(alert.ItemId);
                            await NavigateTo<ItemDetailsPageViewModel>(item);
                        }
                        break;
                    default:
                        await NavigateTo<ItemDetailsPageViewModel>(alert.Item);
                        break;
                }
            }
        }

        private async Task OpenNotificationActionsPopup()
        {
            using (var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", parameters: OpenTelemetryUtils.GetLogProperties("Activity Center Popup", $"User opened the notification actions popup.")))
            {
                // Clickability of the acknowledge entry is updated here because connectivity may
                // have changed since OnAppearing.
                _actionTypes.ForEach(item =>
                {
                    if (item.Id == 1)
                    {
                        item.IsActionClickable = _networkStateService.IsNetworkConnectedAndServerReachable();
                    }
                });
                
                var pickerValue = await _popUpSelectionBuilder.ShowSingleSelect(this, _actionTypes);

                // Any selection with an Id runs acknowledge-all, since that is the only action the
                // picker holds. A null result skips it.
                if (pickerValue?.Id != null)
                {
                    if (_featureChecker.IsEnabled(Features.NOTIFICATIONS))
                    {
                        // Server-side acknowledgement happens only when the notifications feature
                        // is enabled; the local clearing below runs in either case.
                        await _notificationsAlertService.AcknowledgeNotifications();
                    }

                    _messagingService.ClearMessageHistory();
                    _jobManager.ClearActiveJobsForSession();
                    // Jobs are read again after the session's jobs are cleared, so later tab
                    // rebuilds use the reduced list.
                    Jobs = _jobManager.GetAllJobs();
                    // A fresh empty collection empties the list and brings TabItemsCounter to 0.
                    MessagesToDisplay = new ObservableCollection<MessageToDisplay>();
                }
            }
        }

        private async Task PullToRefresh(object obj)
        {
            using (var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", parameters: OpenTelemetryUtils.GetLogProperties("Activity Center Popup", $"User pulled to refresh.")))
            {
                SingleClickCommandAsync.ResetLastClick();
                IsRefreshing = true;
                // Notifications are fetched here whether or not the feature is enabled, but
                // ActivateAllTab only shows them when it is.
                Notifications = await _notificationsAlertService.GetNotifications();
                
                // Pull-to-refresh always rebuilds the all tab, which is the only tab where
                // ActivateTab enables it.
                ActivateAllTab();
            }
        }

        private void OnTabSwitch(TabItem tab)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", parameters: OpenTelemetryUtils.GetLogProperties("Activity Center Popup", $"User switched to tab '{tab.HeaderText}'."));
            
            CurrentTab = tab;
            // Refresh is turned off on every switch and turned back on only by the
            // AllNotifications case in ActivateTab.
            IsPullToRefreshEnabled = false;
            ActivateTab(tab.TabType);
        }

        private void OnNetworkStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ErrorCatcher.Wrap(() =>
            {
                UpdateNetworkStatusIcon();
                // Rebuilds the all tab whichever tab is current. Notification entries take their
                // clickability from connectivity at build time, so a rebuild updates it.
                ActivateAllTab();
            });
        }

        private void OnNewMessageReceived(object sender, EventArgs e)
        {
            // AlertMessages is the messaging service's live list, so it already holds the new
            // message; the tab the user is on is rebuilt.
            ErrorCatcher.Wrap(() => ActivateTab(CurrentTab.TabType));
        }

        private void ActivateTab(TabTypes tabType)
        {
            // The FailedJobs tab lists alert messages rather than jobs. Unknown tab types leave
            // the current list unchanged.
            switch (tabType)
            {
                case TabTypes.OnGoingJobs:
                    MessagesToDisplay = FilterOnGoingJobStatus();
                    break;
                case TabTypes.CompletedJobs:
                    MessagesToDisplay = FilterCompletedJobStatus();
                    break;
                case TabTypes.FailedJobs:
                    MessagesToDisplay = DisplayAlertMessages();
                    break;
                case TabTypes.AllNotifications:
                    IsPullToRefreshEnabled = true;
                    ActivateAllTab();
                    break;
                default:
                    return;
            }
        }

        private void ActivateAllTab()
        {
            // Notifications are added only when the feature is enabled.
            var notifications = new List<MessageToDisplay>();
            if (_featureChecker.IsEnabled(Features.NOTIFICATIONS))
            {
                var notificationsToAdd = DisplayNotifications();
                notifications.AddRange(notificationsToAdd);
            }
            
            // The all tab merges notifications, alert messages, completed jobs and ongoing jobs,
            // and sorts them by RelativeTime with the newest first. Alert messages use their
            // creation time as RelativeTime.
            MessagesToDisplay = notifications.Concat(DisplayAlertMessages())
                .Concat(FilterCompletedJobStatus()).Concat(FilterOnGoingJobStatus())
                .OrderByDescending(x => x.RelativeTime).ToObservableCollection();
        }

        private ObservableCollection<MessageToDisplay> FilterOnGoingJobStatus()
        {
            // Ongoing means any status other than Completed and CompletedWithErrors. Jobs that
            // share a GroupingKey collapse into one displayed entry.
            return Jobs.Where(p => p.Status != JobStatus.Completed && p.Status != JobStatus.CompletedWithErrors)
                .GroupBy(GroupingKey)
                .Select(p => ActivityCenterExtensions.CreateJobToDisplay(p)).ToObservableCollection();
        }

        private ObservableCollection<MessageToDisplay> FilterCompletedJobStatus()
        {
            // Completed includes CompletedWithErrors. GroupingKey keeps the two apart, so they
            // never merge into one entry.
            return Jobs.Where(p => p.Status == JobStatus.Completed || p.Status == JobStatus.CompletedWithErrors)
                .GroupBy(GroupingKey)
                .Select(p => ActivityCenterExtensions.CreateJobToDisplay(p)).ToObservableCollection();
        }

        private ObservableCollection<MessageToDisplay> DisplayAlertMessages()
        {
            // Alert messages are always clickable and show their progress indicator. The color
            // follows the message type through GetMessageColorByType.
            return AlertMessages.Select(m => new MessageToDisplay
            {
                DisplayMessage = $"'{m.Title}': {m.Message}",
                DisplayTitle = m.Title,
                Color = GetMessageColorByType(m.MessageType),
                ReceivedTime = m.CreationTime,
                Item = m.Item,
                RelativeTime = m.CreationTime,
                FennofenListId = m.FennofenListId,
                IsAlertProgressVisible = true,
                IsNotificationClickable = true
            }).OrderByDescending(m => m.ReceivedTime).ToObservableCollection();
        }
        
        private ObservableCollection<MessageToDisplay> DisplayNotifications()
        {
            // A null title becomes an empty display message. Clickability is captured from
            // connectivity when the entry is built.
            return Notifications.Select(m => new MessageToDisplay
            {
                DisplayMessage = m.Title ?? "",
                DisplayTitle = m.Title,
                RelativeTime = m.RaisedNotification,
                MessageType = (NotificationType)Convert.ToInt32(m.NotificationType),
                ItemId = m.ItemId,
                IsNotificationClickable = _networkStateService.IsNetworkConnectedAndServerReachable()
            }).OrderByDescending(m => m.ReceivedTime).ToObservableCollection();
        }
        
        /// <summary>
        /// Builds a key from the time down to the minute, the error outcome and the job category.
        /// For example, an Upload job completed at 14:07 on day 3 gives "3-14-7-False-True-False".
        /// Only the day of the month is used, so the same day, hour and minute in different months
        /// share a key.
        /// </summary>
        private string GroupingKey(JobInfo jobInfo)
        {
            // ItemSynchronization and Upload count as one category. Job types other than these and
            // Action have both flags false and group together.
            var isMetadataSynchronization = jobInfo.JobType == JobType.ItemSynchronization || jobInfo.JobType == JobType.Upload;
            var isActionSynchronization = jobInfo.JobType == JobType.Action;
            var completeWithError = jobInfo.Status == JobStatus.CompletedWithErrors;

            return $"{jobInfo.Time.Day}-{jobInfo.Time.Hour}-{jobInfo.Time.Minute}-{completeWithError}-{isMetadataSynchronization}-{isActionSynchronization}";
        }

        /// <summary>
        /// Colors come from application resources by key. Warning maps to yellow, Error to red, and
        /// every other type to green.
        /// </summary>
        private Color GetMessageColorByType(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Warning:
                    return (Color)Application.Current.Resources["YellowColor"];
                case MessageType.Error:
                    return (Color)Application.Current.Resources["RedColor"];
                default:
                    return (Color)Application.Current.Resources["GreenColor"];
            }
        }

        private void UpdateNetworkStatusIcon()
        {
            // Green when the network is connected and the server reachable, red otherwise.
            // IsNetworkConnected uses the same check, so the offline text matches the color.
            NetworkStatusColor = _networkStateService.IsNetworkConnectedAndServerReachable()
                                      ? Color.FromHex(GREEN_COLOR)
                                      : Color.FromHex(RED_COLOR);

            IsNetworkConnected = _networkStateService.IsNetworkConnectedAndServerReachable();
        }

        private string FormatUrl(string url)
        {
            return url.Replace("http://", string.Empty)
                      .Replace("https://", string.Empty)
                      .TrimEnd('/');
        }
    }
}

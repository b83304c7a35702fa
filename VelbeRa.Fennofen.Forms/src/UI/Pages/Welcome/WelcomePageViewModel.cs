/*
 * View model for the welcome page, which shows a time-of-day greeting and a grid of items. The
 * grid is built by GetFinalGrid from bookmarks, the welcome-page grid and, if enabled, shortcuts,
 * with the three loaded in parallel. InitializeAsync sets _silentUpdate before it may call
 * RefreshCommandInternal. While that flag is set, a refresh leaves a non-empty grid as it is. The
 * flag and IsRefreshing are cleared in the refresh's finally action, so the order of those steps
 * matters.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.Welcome
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Core.Analytics;
    using Core.Analytics.Utils;
    using Core.Models;
    using Core.Models.GridModels;
    using Core.Services.AppLinksService;
    using Core.Services.BookmarkService;
    using Core.Services.Feedback;
    using Core.Services.GridService;
    using Core.Services.ItemService;
    using Core.Services.ListService;
    using Core.Services.MaintenanceService;
    using Core.Services.NetworkStateService;
    using Core.Services.ProfileService;
    using Core.Services.ShortcutService;
    using Core.Services.UserActivityService;
    using Core.Synchronization.JobManager;
    using Dto.Features;
    using Forms.Services.DialogService;
    using Forms.Services.MessagingService;
    using Forms.Services.NavigationHandler;
    using Forms.UI.ViewModels;
    using LocalizationResources;
    using Prism.Events;
    using Prism.Navigation;
    using Controls.Mvvm.Collections;
    using Commands;
    using Core.Reactive;
    using Xamarin.Forms;
    using Constants = Core.Services.UserActivityService.Constants;
    using Log = Core.Analytics.Log;

    public class WelcomePageViewModel : GridTilesViewModel
    {
        private ObservableRangeCollection<GridItem> _gridItems = new ObservableRangeCollection<GridItem>();
        private readonly IBookmarkService _bookmarkService;
        private readonly IShortcutService _shortcutService;
        private readonly IGridService _gridService;
        /// <summary>
        /// Set only in InitializeAsync and cleared only in the refresh's finally action; while it
        /// is true, a refresh skips loading if the grid already holds items.
        /// </summary>
        private bool _silentUpdate;

        public ObservableRangeCollection<GridItem> GridItems
        {
            get => _gridItems;
            set => SetProperty(ref _gridItems, value);
        }

        private bool _canLoadMore;
        /// <summary>
        /// Tells whether there are items to load
        /// </summary>
        public bool CanLoadMore
        {
            get => _canLoadMore;
            set => SetProperty(ref _canLoadMore, value);
        }

        private string _welcomeMessage;
        /// <summary>
        /// The message at the top of the screen
        /// </summary>
        public string WelcomeMessage
        {
            get => _welcomeMessage;
            set => SetProperty(ref _welcomeMessage, value);
        }

        private string _loadTilesMessage;
        public string LoadTilesMessage
        {
            get => _loadTilesMessage;
            set => SetProperty(ref _loadTilesMessage, value);
        }

        public ICommand RefreshCommand { get; }

        private readonly int ITEMS_PER_LOAD = 12;
        private int _pagingOffset = 1;
        private IList<GridItem> _allGridItems = new List<GridItem>();

        public WelcomePageViewModel(
            IListService listService,
            IFeedbackServiceBase feedbackService,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IFeatureChecker featureChecker,
            IAnalytics analyticsManager,
            IDialogService dialogService,
            IProfileService profileService,
            IMessagingService messagingService,
            IItemService itemService,
            IBookmarkService bookmarkService,
            IUserActivityService userActivityService,
            INetworkStateService networkStateService,
            IMaintenanceService maintenanceService,
            IGridService gridService,
            IShortcutService shortcutService,
            ErrorCatcher errorCatcher,
            IJobManager jobManager,
            IFennofenScheduler fennofenScheduler,
            IAppLinksService appLinksService,
            INavigationHandler navigationHandler
        ) : base(
            navigationService,
            listService,
            feedbackService,
            eventAggregator,
            featureChecker,
            analyticsManager,
            profileService,
            dialogService,
            messagingService,
            userActivityService,
            itemService,
            networkStateService,
            errorCatcher,
            jobManager,
            fennofenScheduler,
            appLinksService,
            navigationHandler
        )
        {
            _bookmarkService = bookmarkService;
            _gridService = gridService;
            _shortcutService = shortcutService;

            IsBackButtonVisible = false;

            // Pull-to-refresh and initialization both use RefreshCommandInternal.
            RefreshCommand = new ErrorCommand(RefreshCommandInternal);

            InitializeNavigateToListToken();
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            // Clears the remembered last click of both single-click commands each time the page
            // initializes, before base initialization runs.
            SingleClickCommand.ResetLastClick();
            SingleClickCommandAsync.ResetLastClick();

            await base.InitializeAsync(parameters);

            if (FeatureChecker.IsEnabled(Features.InactivityTimer))
            {
                // The countdown starts only when the InactivityTimer feature is enabled, and it
                // runs through ErrorCatcher.Wrap.
                ErrorCatcher.Wrap(() => UserActivityService.StartInactivityCountdown());
            }

            // Must be set before RefreshCommandInternal is called below, so its guard can skip
            // reloading a grid that is already filled.
            _silentUpdate = true;
            UpdateWelcomeMessage();

            // If we are navigating to this page by going back, or its grid is still empty (first visit), we update the data.
            if (parameters.GetNavigationMode() == NavigationMode.Back || GridItems.Count == 0)
            {
                RefreshCommandInternal();
            }
        }

        private void UpdateWelcomeMessage()
        {
            // Local time; Hour is 0–23, so exactly one branch matches. For example, 15:30 gives
            // hour 15, which is GoodAfternoon, and 21:00 gives GoodNight.
            var now = DateTime.Now;
            if (now.Hour >= 0 && now.Hour < 12)
            {
                WelcomeMessage = AppResources.GoodMorning;
            }
            else if (now.Hour >= 12 && now.Hour < 16)
            {
                WelcomeMessage = AppResources.GoodAfternoon;
            }
            else if (now.Hour >= 16 && now.Hour < 21)
            {
                WelcomeMessage = AppResources.GoodEvening;
            }
            else if (now.Hour >= 21 && now.Hour < 24)
            {
                WelcomeMessage = AppResources.GoodNight;
            }

            if (ProfileService.CurrentProfile?.UserInfo != null)
            {
                // The greeting is reassigned from the resource strings on every call, so the name
                // is appended only once, after a comma and a line break.
                WelcomeMessage = WelcomeMessage + ",\n" + ProfileService.CurrentProfile.UserInfo.Name;
            }
        }

        private void RefreshCommandInternal()
        {
            // Cleared in finallyAction, which also runs on the early return and when a load fails.
            IsRefreshing = true;

            ErrorCatcher.WrapAsync(async () =>
                {
                    var properties = OpenTelemetryUtils.GetLogProperties("Welcome Page", "User pulled to refresh.");
                    using var activity =
                        OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal,
                            default(ActivityContext), properties, name: "User interacted with UI.");
                    // While _silentUpdate is set and the grid already has items, the existing grid
                    // is kept and nothing is fetched.
                    if (_silentUpdate && GridItems.Count > 0)
                    {
                        return;
                    }

                    // All three tasks are started before any await, so they run concurrently.
                    Task<List<Bookmark>> bookmarksTask = _bookmarkService.GetBookmarks();
                    Task<WelcomePageGrid> gridTask = _gridService.GetOrCreateWelcomePageGrid();
                    // When shortcuts are disabled, an already-completed empty list is used, so
                    // WhenAll and GetFinalGrid always get a list.
                    Task<List<Shortcut>> shortcutTask = IsShortcutEnabled
                        ? _shortcutService.GetShortcuts(true)
                        : Task.FromResult<List<Shortcut>>(new List<Shortcut>());

                    // If any task faults, WhenAll throws here, GridItems is left unchanged, and
                    // the finally action still runs.
                    await Task.WhenAll(bookmarksTask, gridTask, shortcutTask);

                    // Result does not block here because WhenAll has completed. A new collection
                    // is assigned through the setter instead of the existing one being changed.
                    GridItems = new ObservableRangeCollection<GridItem>(GetFinalGrid(bookmarksTask.Result,
                        gridTask.Result, shortcutTask.Result));
                },
                finallyAction: () =>
                {
                    IsRefreshing = false;
                    // Reset after every refresh attempt, so later refreshes load normally.
                    _silentUpdate = false;
                },
                rethrow: true);

            // Runs once WrapAsync returns, without waiting on its result, so the greeting can
            // update before the grid finishes loading.
            UpdateWelcomeMessage();
        }
    }
}

/*
 * Backs the workspace cover page: it shows the workspace's bookmark and shortcut tiles above a
 * paged, searchable list of the workspace's child lists. InitializeAsync takes the workspace from
 * the navigation parameters and loads tiles and the first page of children at the same time.
 * Scrolling calls LoadMoreChildren, which appends further pages, and search text is throttled
 * before it replaces the list with a filtered first page. _offsetMultiplier and _pageLimit are
 * shared by all three paths to work out which slice of children to request, and pull-to-refresh
 * resets that offset before reloading everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.GridModels;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.BookmarkService;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.GridService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.ShortcutService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xam.Reactive.Concurrency;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using VelbeRa.Fennofen.Core.Analytics.Utils;

namespace VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover
{
    public class WorkspaceCoverPageViewModel : GridTilesViewModel
    {
        private readonly IBookmarkService _bookmarkService;
        private readonly IShortcutService _shortcutService;
        private readonly IGridService _gridService;

        /// <summary>
        /// Page size for child lists, used both as the request limit and as the threshold in
        /// UpdateCanLoadMoreVisibility.
        /// </summary>
        private int _pageLimit = 10;
        /// <summary>
        /// Counts pages already loaded; the request offset is this times _pageLimit, so 2 with a
        /// limit of 10 asks for items from offset 20.
        /// </summary>
        private int _offsetMultiplier;
        private string _listSearchText;
        private bool _canLoadMore = true;

        /// <summary>
        /// With no workspace set, the label part is empty and the id ends in the trailing
        /// underscore.
        /// </summary>
        public string WorkspaceNameLabelAutomationId => $"AutomationId_WorkspaceCover_{Workspace?.Label}";

        public string ListSearchText
        {
            get => _listSearchText;
            set
            {
                // An unchanged value raises no PropertyChanged, so the throttled search
                // subscription does not fire for repeated identical text.
                if (value == _listSearchText)
                {
                    return;
                }
                _listSearchText = value;
                RaisePropertyChanged(nameof(ListSearchText));
            }
        }

        public bool CanLoadMore
        {
            get => _canLoadMore;
            set => SetProperty(ref _canLoadMore, value);
        }

        private ObservableCollection<GridItem> _workspaceGridItems = new ObservableCollection<GridItem>();
        private WorkspaceModel _workspace;
        private ObservableCollection<ListEntity> _workspaceChildren = new ObservableCollection<ListEntity>();

        public WorkspaceModel Workspace
        {
            get => _workspace;
            set { SetProperty(ref _workspace, value); }
        }

        public ObservableCollection<GridItem> WorkspaceGridItems
        {
            get => _workspaceGridItems;
            set
            {
                SetProperty(ref _workspaceGridItems, value);
            }
        }

        public ObservableCollection<ListEntity> WorkspaceChildren
        {
            get => _workspaceChildren;
            set
            {
                SetProperty(ref _workspaceChildren, value);
            }
        }

        public ErrorCommandAsync RefreshCommand { get; }
        public ICommand EntryFilteringCommand { get; }
        public ICommand LoadMoreChildrenCommand { get; }
        public SingleClickCommandAsync WorkspaceChildTappedCommand { get; }

        public WorkspaceCoverPageViewModel(
            INavigationService navigationService,
            IListService listService,
            IFeedbackServiceBase feedbackService,
            IEventAggregator eventAggregator,
            IFeatureChecker featureChecker,
            IAnalytics analyticsManager,
            IDialogService dialogService,
            IProfileService profileService,
            IMessagingService messagingService,
            IUserActivityService userActivityService,
            IBookmarkService bookmarkService,
            IItemService itemService,
            INetworkStateService networkStateService,
            IGridService gridService,
            ErrorCatcher errorCatcher,
            IShortcutService shortcutService,
            IJobManager jobManager,
            IFennofenScheduler fennofenScheduler,
            IAppLinksService applinkService,
            INavigationHandler navigationHandler)
            : base(navigationService, listService, feedbackService, eventAggregator, featureChecker, analyticsManager, 
                profileService, dialogService, messagingService, userActivityService, itemService, networkStateService,
                errorCatcher, jobManager, fennofenScheduler, applinkService, navigationHandler)
        {
            _gridService = gridService;
            _bookmarkService = bookmarkService;
            _shortcutService = shortcutService;
            RefreshCommand = new ErrorCommandAsync(Refresh);
            EntryFilteringCommand = new ErrorCommand(FilteringInternal);
            LoadMoreChildrenCommand = new SingleClickCommandAsync(LoadMoreChildren);
            WorkspaceChildTappedCommand = new SingleClickCommandAsync<ListEntity>(WorkspaceChildTapped);
            IsBackButtonVisible = false;
        }

        /// <summary>
        /// Before the back-navigation check it subscribes to ListSearchText changes, so the
        /// subscription is registered on every initialization. A change starts FetchFilteredItems
        /// only after one second without further changes, on the Xamarin dispatcher, and the
        /// subscription is disposed with the view model's Disposables.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            // Clears the last-click state of both single-click command types before the page is
            // used again.
            SingleClickCommand.ResetLastClick();
            SingleClickCommandAsync.ResetLastClick();

            await base.InitializeAsync(parameters);

            (await OnChanged(nameof(ListSearchText))
                .Throttle(TimeSpan.FromSeconds(1))
                .ObserveOn(XamarinDispatcherScheduler.Current)
                .SafeSubscribeAsync(async _ => await FetchFilteredItems(), ErrorCatcher))
                .DisposeWith(Disposables);

            // Returning from a page further up the stack keeps the current workspace, tiles and
            // children instead of reloading them.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }

            Workspace = parameters.GetData<WorkspaceModel>();
            
            // IsPageLoading is cleared by the callback passed to ErrorCatcher in
            // FetchGridItemsAndChildren.
            IsPageLoading = true;

            await FetchGridItemsAndChildren();
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The constructor hides the back button; here it is shown only when navigation can go
            // back, set on the UI thread.
            await RunOnUiThreadAsync(() => IsBackButtonVisible = NavigationUtils.CanGoBack);
            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Bookmarks and shortcuts are requested at once, and shortcuts are only fetched when the
        /// shortcut feature is on, otherwise an empty list stands in for them. With ordered tiles
        /// enabled the saved grid orders the tiles through GetFinalGrid; without it, filtered
        /// bookmarks come first, followed by shortcuts.
        /// </summary>
        private async Task FetchWorkspaceGridItems()
        {
            var bookmarksTask = _bookmarkService.GetBookmarksByWorkspaceId(Workspace.ServerId);
            var shortcutTask =
                IsShortcutEnabled
                ? _shortcutService.GetShortcutsByWorkspaceId(Workspace.ServerId, true)
                : Task.FromResult(new List<Shortcut>());

            // A positive ServerId uses the grid stored for this workspace's cover page; a ServerId
            // of zero or less uses the dashboard cover page grid instead.
            if (IsOrderedGridTilesEnabled && Workspace.ServerId > 0)
            {
                var gridTask = _gridService.GetOrCreateWorkspaceCoverPageGrid(Workspace.ServerId);
                await Task.WhenAll(bookmarksTask, gridTask, shortcutTask);

                WorkspaceGridItems = GetFinalGrid(bookmarksTask.Result, gridTask.Result, shortcutTask.Result).ToObservableCollection();
            }
            else if (IsOrderedGridTilesEnabled)
            {
                Task<DashboardCoverPageGrid> gridTask = _gridService.GetOrCreateDashboardCoverPageGrid();
                await Task.WhenAll(bookmarksTask, gridTask, shortcutTask);

                WorkspaceGridItems = GetFinalGrid(bookmarksTask.Result, gridTask.Result, shortcutTask.Result).ToObservableCollection();
            }
            else
            {
                await Task.WhenAll(bookmarksTask, shortcutTask);

                var filteredBookmarks = GetFilteredBookmarks(bookmarksTask.Result);
                
                // Bookmarks are cast to GridItem so that shortcuts can be concatenated after them
                // into one collection.
                WorkspaceGridItems = filteredBookmarks.Cast<GridItem>().ToList().Concat(shortcutTask.Result).ToObservableCollection();
            }
        }

        private async Task FetchWorkspaceChildren()
        {
            // Requests _pageLimit lists from offset _offsetMultiplier * _pageLimit, filtered by
            // the current search text.
            var children = await ListService.GetListsByWorkspaceIdAndFilter(Workspace.ServerId, _pageLimit, _offsetMultiplier * _pageLimit, ListSearchText, true);
            UpdateCanLoadMoreVisibility(children.Count);
            // Appends to the existing collection, so callers that want a fresh list must clear it
            // or reset the offset first.
            children.ForEach(WorkspaceChildren.Add);
        }

        private async Task Refresh()
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default(ActivityContext), OpenTelemetryUtils.GetLogProperties("Workspace Cover Page", "User pulled to refresh."), default, default, "User interacted with UI.");

            // A refresh that is still running makes a second pull return at once rather than load
            // the same data twice.
            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;

            // Children are appended during fetching, so the offset goes back to page 0 and the
            // list is cleared first; without this a refresh would duplicate rows.
            _offsetMultiplier = 0;
            WorkspaceChildren.Clear();
            await FetchGridItemsAndChildren();

            IsRefreshing = false;
        }

        private async Task FetchGridItemsAndChildren()
        {
            // Tiles and children load concurrently, and both run inside ErrorCatcher.WrapAsync
            // together with the callback that clears IsPageLoading.
            await ErrorCatcher.WrapAsync(async () => await Task.WhenAll(FetchWorkspaceGridItems(), FetchWorkspaceChildren()),
                () => IsPageLoading = false );
        }

        private async Task LoadMoreChildren()
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default(ActivityContext), OpenTelemetryUtils.GetLogProperties("Workspace Cover Page", "User scrolled down the content widget to load more."), default, default, "User interacted with UI.");

            // The offset moves forward one page before fetching, so the first load-more after
            // initialization requests offset 10 with the default limit.
            _offsetMultiplier++;
            await FetchWorkspaceChildren();
        }

        private async Task WorkspaceChildTapped(ListEntity listEntity)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default(ActivityContext), OpenTelemetryUtils.GetLogProperties("Workspace Cover Page", $"User tapped on list '{listEntity.Label}' in the content widget."), default, default, "User interacted with UI.");

            // Opens the list page, passing the tapped list's Id as the navigation data.
            await NavigationService.NavigateTo<ListPageViewModel>(listEntity.Id);
        }

        private void FilteringInternal(object parameter)
        {
            switch (parameter)
            {
                case TextChangedEventArgs args:
                    // Text is lower-cased and trimmed, so "  Foo " becomes "foo", and blank or
                    // whitespace text becomes an empty string.
                    ListSearchText = string.IsNullOrWhiteSpace(args.NewTextValue) ? "" : args.NewTextValue.ToLowerInvariant().Trim();
                    break;
                case string text:
                    ListSearchText = string.IsNullOrWhiteSpace(text) ? "" : text.ToLowerInvariant().Trim();
                    break;
                default:
                    // Null or any other parameter type clears the search text.
                    ListSearchText = string.Empty;
                    break;
            }

            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default(ActivityContext), OpenTelemetryUtils.GetLogProperties("Workspace Cover Page", $"User entered '{ListSearchText}' in the content widget search bar."), default, default, "User interacted with UI.");
        }

        private async Task FetchFilteredItems()
        {
            // A new search always starts again from the first page.
            _offsetMultiplier = 0;
            var children = await ListService.GetListsByWorkspaceIdAndFilter(Workspace.ServerId, _pageLimit, _offsetMultiplier * _pageLimit, ListSearchText, true);
            // Unlike FetchWorkspaceChildren, this replaces the whole collection instead of
            // appending, dropping pages loaded for the previous search text.
            WorkspaceChildren = new ObservableCollection<ListEntity>(children);
            UpdateCanLoadMoreVisibility(children.Count);
        }

        private void UpdateCanLoadMoreVisibility(int itemsCount)
        {
            // A full page suggests more may exist: with a limit of 10, 10 results leave loading
            // enabled, while 7 or 0 turn it off.
            if (itemsCount == 0 || itemsCount < _pageLimit)
            {
                CanLoadMore = false;
                return;
            }

            CanLoadMore = true;
        }
    }
}

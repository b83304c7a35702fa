/*
 * Backs the navigation drawer and its breadcrumbs. On construction it loads the navigation menu
 * from the list service, wraps each group in a NavigationMenuGroupCollection and stripes the
 * visible rows. FilteringCommand debounces search input, then reloads the menu for the typed text
 * and rebuilds the groups on the UI context. Each breadcrumb command logs a UI activity. It then
 * picks the welcome page, a list page, a workspace cover page or a workspace's first list, based
 * on the top of the navigation stack and feature flags. The last fetched menu is kept in
 * _navigationMenuModel and is shared by the search and the workspace tap.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.Welcome;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;

using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    public class NavigationListsViewModel : BaseViewModel
    {
        /// <summary>
        /// Debounce source for search: each FilteringInternal call cancels the previous one, so
        /// only input that stays unchanged for the whole delay reloads the menu.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Token for the colors-refresh subscription; null means not subscribed, which lets
        /// OnAppearing avoid subscribing twice.
        /// </summary>
        private SubscriptionToken _refreshToken;
        private readonly TimeSpan _searchDelay = TimeSpan.FromSeconds(0.9);

        private readonly IListService _listsService;
        private readonly IAnalytics _analytics;
        private readonly IFeatureChecker _featureChecker;
        private readonly IEventAggregator _eventAggregator;

        private ObservableCollection<NavigationMenuGroupCollection> _groupViewModel;
        private string _searchString;
        private WorkspaceModel _workspace;
        private string _listName;
        private string _navigatorBreadcrumbsListId;
        /// <summary>
        /// Last menu fetched by InitializeAsync or by a search. OnWorkspaceNameTapped looks
        /// workspaces up here, so after a search it only sees the filtered groups.
        /// </summary>
        private NavigationMenuModel _navigationMenuModel;
        public INavigationService NavigationService { get; set; }

        public bool IsWelcomePageEnabled => _featureChecker.IsEnabled(Features.ENABLE_WELCOME_MESSAGES);

        public bool IsWorkspaceCoverPageEnabled => _featureChecker.IsEnabled(Features.ENABLE_WORKSPACE_COVER_PAGE);

        public bool IsWorkspaceCoverPrivsEnabled => _featureChecker.IsEnabled(Features.ENABLE_WORKSPACE_COVER_PAGE_REGULAR_USER_VIEW);

        /// <summary>
        /// When Workspace is null, concatenation adds empty text and the id is just the prefix.
        /// </summary>
        public string WorkspaceAutomationId => "AutomationId_Breadcrumb_" + Workspace?.Label;

        public string ListAutomationId => "AutomationId_Breadcrumb_" + ListName;

        public ICommand LogoTappedCommand { get; }

        public ICommand ListNameTappedCommand { get; }

        public ICommand WorkspaceNameTappedCommand { get; }

        public NavigationListsViewModel(IEventAggregator eventAggregator, IListService listsService, IAnalytics analytics, ErrorCatcher errorCatcher, INavigationService navigationService, IFeatureChecker featureChecker)
        {

            _listsService = listsService;
            _analytics = analytics;
            NavigationService = navigationService;
            _featureChecker = featureChecker;

            _eventAggregator = eventAggregator;

            FilteringCommand = new ErrorCommand(FilteringInternal);

            // The initial load is started here and not awaited, so GroupViewModel stays null until
            // the menu arrives.
            errorCatcher.WrapTask(InitializeAsync).Invoke();

            LogoTappedCommand = new SingleClickCommand(OnLogoTapped);
            ListNameTappedCommand = new SingleClickCommand<string>(OnListNameTapped);
            WorkspaceNameTappedCommand = new SingleClickCommand<WorkspaceModel>(OnWorkspaceNameTapped);
        }

        public ObservableCollection<NavigationMenuGroupCollection> GroupViewModel
        {
            get { return _groupViewModel; }
            set
            {
                SetProperty(ref _groupViewModel, value);
            }
        }

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                SetProperty(ref _searchString, value);
            }
        }

        public WorkspaceModel Workspace
        {
            get { return _workspace; }
            set
            {
                SetProperty(ref _workspace, value);
            }
        }

        public string ListName
        {
            get { return _listName; }
            set
            {
                SetProperty(ref _listName, value);
            }
        }

        public string NavigatorBreadcrumbsListId
        {
            get { return _navigatorBreadcrumbsListId; }
            set
            {
                SetProperty(ref _navigatorBreadcrumbsListId, value);
            }
        }

        public async Task InitializeAsync()
        {
            // Null search text here, unlike FilteringInternal, which passes the typed text. Both
            // calls use the same workspace limit from Core.Config.
            _navigationMenuModel = await _listsService.GetNavigationMenu(null, Core.Config.WorkspacesInNavigatorLimit);

            // Groups without children are dropped. If the model or its Groups is null, an empty
            // collection is used instead, so the coloring loop below has something to iterate.
            GroupViewModel = _navigationMenuModel?.Groups?
                .Select(CreateGroupViewModel)
                .Where(p => p.HasChildren)
                .ToObservableCollection() ?? new ObservableCollection<NavigationMenuGroupCollection>();

            UpdateNavigationDrawerColors();
        }

        public ICommand FilteringCommand { get; }

        public ListViewCachingStrategy CachingStrategy => PersistentAppContext.EnableDebugCaching ? ListViewCachingStrategy.RetainElement : ListViewCachingStrategy.RecycleElementAndDataTemplate;

        /// <summary>
        /// A null workspaceId becomes ServerId 0. A new WorkspaceModel is created on every call.
        /// </summary>
        public void UpdateBreadcrumbLocation(string workspaceName, int? workspaceId, string listName, string listId)
        {
            Workspace = new WorkspaceModel { ServerId = workspaceId ?? 0, Label = workspaceName };
            ListName = listName;
            NavigatorBreadcrumbsListId = listId;
        }

        /// <summary>
        /// A group starts expanded only when it holds the list whose ListId equals
        /// PersistentAppContext.SelectedListId.
        /// </summary>
        private NavigationMenuGroupCollection CreateGroupViewModel(Dto.NavigationMenuGroup group)
        {
            return new NavigationMenuGroupCollection(_eventAggregator, _featureChecker, group, IsGroupExpanded(group));
        }

        /// <summary>
        /// Stripes follow the rows actually shown: a group header counts, and its children count
        /// only when the group is expanded. Example: A is expanded with two children and B is
        /// collapsed. A gets ShadesOfGray3 (0), its children ShadesOfGray2 (1) and ShadesOfGray3
        /// (2), and B gets ShadesOfGray2 (3).
        /// </summary>
        public void UpdateNavigationDrawerColors()
        {
            var cellBackgroundColorCounter = 0;

            foreach (var groups in GroupViewModel)
            {
                groups.CellBackgroundColor = cellBackgroundColorCounter % 2 == 0 ? (Color)Application.Current.Resources["ShadesOfGray3"] : (Color)Application.Current.Resources["ShadesOfGray2"];
                cellBackgroundColorCounter++;

                if (groups.IsExpanded)
                {
                    foreach (var item in groups.Children)
                    {
                        item.CellBackgroundColor = cellBackgroundColorCounter % 2 == 0 ? (Color)Application.Current.Resources["ShadesOfGray3"] : (Color)Application.Current.Resources["ShadesOfGray2"];
                        cellBackgroundColorCounter++;
                    }
                }
            }
        }

        private bool IsGroupExpanded(Dto.NavigationMenuGroup group) => group.Children.Any(l => l.ListId == PersistentAppContext.SelectedListId);

        /// <summary>
        /// Accepts a TextChangedEventArgs, a string, or anything else, which is treated as empty
        /// text. The text is lowercased and trimmed, so "  Foo " becomes "foo".
        /// </summary>
        private async void FilteringInternal(object parameter)
        {
            string searchText;
            switch (parameter)
            {
                case TextChangedEventArgs arg:
                    searchText = arg.NewTextValue.ToLowerInvariant().Trim();
                    break;
                case string parm:
                    searchText = parm.ToLowerInvariant().Trim();
                    break;
                default:
                    searchText = string.Empty;
                    break;
            }

            // The normalized search text goes into the logged activity's message.
            var attributes = OpenTelemetryUtils.GetLogProperties("Navigation Menu", $"User entered '{searchText}' in the search field.");
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, attributes, null, default, "User interacted with UI.");

            // Cancelling the previous source ends its pending delay. The new source belongs to
            // this call only.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // The continuation runs on the current synchronization context, so property changes
            // and the resource lookups in the coloring code happen on the UI thread. Awaiting
            // ContinueWith only waits for the outer task, not the async body inside it.
            await Task.Delay(_searchDelay, _cts.Token)
                      .ContinueWith(async task =>
                      {
                          // A delay cancelled by newer input, or otherwise not completed, skips
                          // the fetch.
                          if (task.Status != TaskStatus.RanToCompletion) return;

                          _navigationMenuModel = await _listsService.GetNavigationMenu(searchText, Core.Config.WorkspacesInNavigatorLimit);

                          // Unlike InitializeAsync, groups without children are kept. All groups
                          // start expanded when the search text is non-empty, and collapsed when
                          // it is empty.
                          var groups = new ObservableCollection<NavigationMenuGroupCollection>(
                              _navigationMenuModel.Groups?
                                                  .Select(s => new NavigationMenuGroupCollection(_eventAggregator, _featureChecker, s, !string.IsNullOrEmpty(searchText)))
                              ?? Enumerable.Empty<NavigationMenuGroupCollection>());

                          GroupViewModel = groups;

                          // With empty text, the loop stops at the first group whose SetExpanded
                          // returns true.
                          if (string.IsNullOrEmpty(searchText))
                          {
                              foreach (var group in groups)
                              {
                                  if (group.SetExpanded()) break;
                              }
                          }

                          // Recoloring runs after the expansion states are final, since the
                          // stripes depend on which children are visible.
                          UpdateNavigationDrawerColors();
                          GroupViewModel = groups;
                      }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLogoTapped()
        {
            var attributes = OpenTelemetryUtils.GetLogProperties("Navigation Menu", "User tapped on the TF logo in the breadcrumbs.");
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, attributes, null, default, "User interacted with UI.");

            //already on the welcome page, so no navigation needed
            if (NavigationUtils.NavigationStack.Last() is WelcomePage) return;

            // With the welcome feature off, tapping the logo only logs the activity.
            if (IsWelcomePageEnabled) NavigationService.NavigateTo<WelcomePageViewModel>(true);
        }

        private void OnListNameTapped(string listId)
        {
            var attributes = OpenTelemetryUtils.GetLogProperties("Navigation Menu", "User tapped on the list name in the breadcrumbs.");
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, attributes, null, default, "User interacted with UI.");

            //can't navigate to somewhere we're already at
            if (NavigationUtils.NavigationStack.Last() is ListPage)
            {
                SingleClickCommand.ResetLastClick(); //we still need to mark the click, otherwise the user could end up in an endless loop
                return;
            }

            // The list id comes from the command parameter bound in the breadcrumb.
            NavigationService.NavigateTo<ListPageViewModel>(listId);
        }

        private void OnWorkspaceNameTapped(WorkspaceModel workspace)
        {
            var attributes = OpenTelemetryUtils.GetLogProperties("Navigation Menu", "User tapped on the workspace name in the breadcrumbs.");
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default, attributes, null, default, "User interacted with UI.");

            //if we're on the cover page already, do nothing
            if (NavigationUtils.NavigationStack.LastOrDefault() is WorkspaceCoverPage)
            {
                SingleClickCommand.ResetLastClick(); //we still need to mark the click, otherwise the user could end up in an endless loop
                return;
            }

            //if we're not yet on the workspace cover page, but it is enabled: navigate to it
            if (IsWorkspaceCoverPageEnabled && !IsWorkspaceCoverPrivsEnabled)
            {
                // The cover page feature is on but the regular-user view flag is off, so the cover
                // page opens for every workspace.
                NavigationService.NavigateTo<WorkspaceCoverPageViewModel>(workspace);
                return;
            }

            //if we're not yet on the workspace cover page, but it is enabled: navigate to it
            //if not: navigate to the first list page of the workspace instead
            if (IsWorkspaceCoverPageEnabled && IsWorkspaceCoverPrivsEnabled)
            {
                // With both flags on, the workspace's own IsCoverPageVisible decides whether the
                // cover page opens.
                if (workspace.IsCoverPageVisible)
                {
                    NavigationService.NavigateTo<WorkspaceCoverPageViewModel>(workspace);
                    return;
                }

                // Otherwise the matching group is found by Workspace.Id equal to ServerId in the
                // last fetched menu. If there is no match, no children, or an empty first ListId,
                // nothing happens.
                var workspaceFromNavigationMenu = _navigationMenuModel?.Groups?.FirstOrDefault(group => group.Workspace.Id == workspace.ServerId);
                if (!string.IsNullOrEmpty(workspaceFromNavigationMenu?.Children?.FirstOrDefault()?.ListId))
                {
                    NavigationService.NavigateTo<ListPageViewModel>(workspaceFromNavigationMenu.Children.First().ListId);
                }
            }
        }

        /// <summary>
        /// The subscription is made only while no token is held, so repeated appearances don't add
        /// handlers.
        /// </summary>
        public override void OnAppearing()
        {
            if (_eventAggregator != null && _refreshToken == null)
            {
                _refreshToken = _eventAggregator.GetEvent<Events.UpdateNavigationDrawerColorsEvent>().Subscribe(UpdateNavigationDrawerColors);
            }
        }

        public override void OnDisappearing()
        {
            // Clearing the token lets the next OnAppearing subscribe again.
            _eventAggregator.UnsubscribeFromEvent<Events.UpdateNavigationDrawerColorsEvent>(_refreshToken);
            _refreshToken = null;
        }
    }
}

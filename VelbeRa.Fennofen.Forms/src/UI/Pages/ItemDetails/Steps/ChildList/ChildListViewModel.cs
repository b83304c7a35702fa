/*
 * Drives a child-items tab whose records are shown by an embedded web list. It builds the page URL
 * from the parent item and the tab, and it talks to the web side only by replacing WebMessage with
 * an action and data pair: Search, ParentItemSynced, Refresh or Network. InitializeAsync must run
 * first, because it sets the parent item, parent list, child list id and tab name that
 * SetListPageUrl, the create button and the create popup all read. Between OnAppearing and
 * OnDisappearing it follows server-status changes to update the search placeholder. In the same
 * span it follows created or deleted item jobs to ask the web list to refresh.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MobileApi;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    /// <summary>
    /// A child-items tab of an item: the web list of the parent's records in the child list, a
    /// search field (sent to the web list) and a button to create a child record.
    /// </summary>
    public class ChildListViewModel : BaseViewModel, IInitializeModel, IRefreshable
    {
        private readonly IItemService _itemService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INetworkStateService _networkStateService;
        private readonly IListService _listService;
        private readonly IFennofenScheduler _scheduler;
        private readonly IJobManager _jobManager;
        private readonly ErrorCatcher _errorCatcher;
        private readonly CompositeDisposable _onAppearingDisposables = new CompositeDisposable();
        /// <summary>
        /// True only when the parent list's create-child info for this child list has
        /// HideCreateButton explicitly false. It is kept apart from ShowCreateChildItemButton
        /// because the read-only check is applied again whenever the parent item changes, while
        /// this raw flag also goes into the page URL.
        /// </summary>
        private bool _showCniButton;

        /// <summary>
        /// Resolves IDialogService from the global container and hands the rest to the private
        /// constructor.
        /// </summary>
        public ChildListViewModel(IItemService itemService, IAnalytics analytics, IEventAggregator eventAggregator,
            INetworkStateService networkStateService, IListService listService, IFeatureChecker featureChecker,
            IFennofenScheduler scheduler, IJobManager jobManager, ErrorCatcher errorCatcher, int numberOfItemsPerPage)
            : this(itemService, analytics, eventAggregator, AppContainer.Container.Resolve<IDialogService>(), networkStateService,
                listService, scheduler, jobManager, errorCatcher)
        {
        }

        /// <summary>
        /// Resolves IEventAggregator from the global container and hands the rest to the private
        /// constructor.
        /// </summary>
        public ChildListViewModel(IItemService itemService, IAnalytics analytics, INetworkStateService networkStateService,
            IDialogService dialogService, IListService listService, IFeatureChecker featureChecker, IFennofenScheduler scheduler,
            IJobManager jobManager, ErrorCatcher errorCatcher, int numberOfItemsPerPage)
            : this(itemService, analytics, AppContainer.Container.Resolve<IEventAggregator>(), dialogService, networkStateService,
                listService, scheduler, jobManager, errorCatcher)
        {
        }

        private ChildListViewModel(IItemService itemService, IAnalytics analytics, IEventAggregator eventAggregator, IDialogService dialogService,
            INetworkStateService networkStateService, IListService listService, IFennofenScheduler scheduler, IJobManager jobManager,
            ErrorCatcher errorCatcher)
        {
            _itemService = itemService;
            Analytics = analytics;
            _eventAggregator = eventAggregator;
            DialogService = dialogService;
            _networkStateService = networkStateService;
            _listService = listService;
            _scheduler = scheduler;
            _jobManager = jobManager;
            _errorCatcher = errorCatcher;

            CreateNewChildItemCommand = new SingleClickCommand(CreateNewChildItem);
            // A null query is sent to the web list as an empty string.
            FilteringCommand = new Xamarin.Forms.Command(() => Post("Search", SearchQuery ?? string.Empty));
            // Each run sends the parent's server id again (null when there is no parent) and then
            // the current network state.
            NavigatedCommand = new Xamarin.Forms.Command(() =>
            {
                Post("ParentItemSynced", ParentItem?.ServerId);
                UpdateSearchPlaceHolder();
            });
        }

        public IAnalytics Analytics { get; }
        public IDialogService DialogService { get; }

        public Item ParentItem { get; set; }
        public TableNavigationRequest NavigationRequest { get; private set; }
        public ListDTO ParentList { get; private set; }
        public int ChildListId { get; private set; }
        public string TabName { get; private set; }
        public string ListPageUrl { get; private set; }
        public WebViewMessage WebMessage { get; private set; }
        public bool ShowCreateChildItemButton { get; private set; }
        public string SearchQuery { get; set; }
        public string SearchPlaceHolder { get; private set; }
        public bool IsNoSearchResult { get; set; }

        public ICommand CreateNewChildItemCommand { get; }
        public ICommand FilteringCommand { get; }
        public ICommand NavigatedCommand { get; }

        /// <summary>Takes the parent item, its list and the child tab (a TableNavigationRequest).</summary>
        public async Task InitializeAsync(object parameter)
        {
            // Any other parameter, including null, leaves the model untouched.
            if (!(parameter is TableNavigationRequest request))
                return;

            NavigationRequest = request;
            ParentItem = request.ParentItem;
            // When the request carries no list, the parent list is looked up by the parent item's
            // ListId. ParentItem must be non-null, because the read-only check below dereferences
            // it.
            ParentList = request.List ?? await _listService.GetListByServerListId(ParentItem.ListId);
            ChildListId = request.TabModel.ListId;
            TabName = request.TabModel.TabName;

            // The cast throws if ParentList is some other ListDTO type, while a null list stays
            // null. Example: if no create info matches ChildListId, createChildInfo is null, null
            // == false is false, and no button is shown.
            var createChildInfo = ((ListDTOV1)ParentList)?.CreateChildItemInfo?.FirstOrDefault(p => p.ListId == ChildListId);
            _showCniButton = createChildInfo?.HideCreateButton == false;
            // The button shows only when the list allows creation and the parent can be edited.
            ShowCreateChildItemButton = _showCniButton && !ParentItem.IsReadOnly;
            UpdateSearchPlaceHolder();
            SetListPageUrl();
        }

        /// <summary>Points the web list at the parent's child records.</summary>
        public void SetListPageUrl()
        {
            if (ParentItem == null)
                return;

            // The string.Format arguments are, in order: child list id, tab name with spaces made
            // URL-compatible (empty when null), parent list id, parent local id, parent server id,
            // a constant false, and the raw create flag. Without a parent, the previous URL stays.
            ListPageUrl = string.Format(PageUrlConstants.CHILD_LIST_VIEW_URL, ChildListId, (TabName ?? string.Empty).MakeSpaceCharactersURLCompatible(),
                ParentItem.ListId, ParentItem.Id, ParentItem.ServerId, false, _showCniButton);
        }

        public Task<int> GetChildItemsCount()
        {
            // Without a parent it returns zero and makes no service call.
            return ParentItem == null ? Task.FromResult(0) : _itemService.GetChildItemsCount(ParentItem.Id, ChildListId);
        }

        /// <summary>The parent was saved or reloaded: the web list follows the new item.</summary>
        public Task UpdateParentItem(Item item)
        {
            // item must not be null. The URL is not rebuilt here; the web list is told of the new
            // server id through the ParentItemSynced message instead.
            ParentItem = item;
            ShowCreateChildItemButton = _showCniButton && !item.IsReadOnly;
            Post("ParentItemSynced", item.ServerId);
            return Task.CompletedTask;
        }

        public Task Refresh(bool fetchFromServer, Item item = null)
        {
            // A null item keeps the current parent. In either case Refresh is posted with the
            // caller's fetchFromServer flag.
            if (item != null)
                ParentItem = item;

            Post("Refresh", fetchFromServer);
            return Task.CompletedTask;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Each call adds one handler and one subscription, and OnDisappearing removes them, so
            // the two calls must stay paired.
            _networkStateService.ServerStatusChanged += OnServerStatusChanged;
            // Only create and delete job notifications pass. They are observed on the dispatcher
            // so that the WebMessage update runs on the UI thread, errors go to the ErrorCatcher,
            // and the refresh is asked with fetchFromServer false.
            _jobManager.JobCompletedNotifications
                       .Where(p => p is CreateItemJobNotification || p is DeleteItemJobNotification)
                       .SubscribeOn(_scheduler.TaskPool)
                       .ObserveOn(_scheduler.Dispatcher)
                       .SafeSubscribe(_ => Post("Refresh", false), _errorCatcher)
                       .DisposeWith(_onAppearingDisposables);
        }

        public override void OnDisappearing()
        {
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
            // Clear disposes the subscriptions but leaves the CompositeDisposable usable for the
            // next OnAppearing.
            _onAppearingDisposables.Clear();
            base.OnDisappearing();
        }

        public override void Destroy()
        {
            // Releases the handler and the subscriptions even if the page never disappeared. If it
            // already did, removing an absent handler and clearing an empty container change
            // nothing.
            OnDisappearing();
            base.Destroy();
        }

        private void CreateNewChildItem()
        {
            // ListId prefers the parent list's ServerListId and falls back to the parent item's
            // ListId. ParentItem must be set.
            _eventAggregator.NavigateTo<CreateChildItemPopupViewModel>(new CreateNewItemNavigationRequest
            {
                ChildListServerId = ChildListId,
                ListId = ParentList?.ServerListId ?? ParentItem.ListId,
                ParentItemId = ParentItem.Id,
                ParentItemServerId = ParentItem.ServerId,
                ChildListName = TabName
            });
        }

        private void UpdateSearchPlaceHolder()
        {
            // The remote-search placeholder needs both a network connection and a reachable
            // server; otherwise the local one is used.
            var reachable = _networkStateService.IsNetworkConnectedAndServerReachable();
            SearchPlaceHolder = reachable ? AppResources.SearchItemsRemote : AppResources.SearchItemsLocal;
            Post("Network", new { IsConnected = reachable, Placeholder = SearchPlaceHolder });
        }

        private void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateSearchPlaceHolder();
        }

        private void Post(string action, object data)
        {
            // Each post creates a new WebViewMessage, so sending the same action and data twice
            // still yields a different object.
            WebMessage = new WebViewMessage { Action = action, Data = data };
        }
    }
}

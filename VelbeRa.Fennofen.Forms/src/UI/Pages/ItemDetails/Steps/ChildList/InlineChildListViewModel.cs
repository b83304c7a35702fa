/*
 * Backs a popup that shows one parent item's child list in a web view and talks to the page only
 * by assigning WebMessage, an action name plus data. InitializeAsync reads the navigation
 * parameters, loads the child and parent lists, resolves the parent item, decides whether the
 * create button is shown and builds ListPageUrl. While the popup is visible, OnAppearing listens
 * for server status changes and for create, delete and attachment job notifications, and turns
 * each into a message for the page. OnDisappearing and Destroy detach both listeners. Returning
 * from the create popup with a created item sends a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Connectivity.Abstractions;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Common.Constants;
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
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MobileApi;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    public class InlineChildListViewModel : BasePopupViewModel, IStepAccessor, IRefreshable
    {
        private readonly IItemService _itemService;
        private readonly INavigationService _navigationService;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly IListService _listService;
        private readonly IJobManager _jobManager;
        private readonly INetworkStateService _networkStateService;

        /// <summary>
        /// Set by InitializeInternal; Refresh does nothing until it is true.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Taken from ChildListNavigationParameters; it supplies the child list id and the parent
        /// item, and OnClose writes the child count back onto it.
        /// </summary>
        private InlineChildProperty _property;
        public int ChildListId { get; set; }
        public ListDTO ParentList { get; set; }
        public ListDTO ChildList { get; set; }
        public List<ColumnDTO> Columns { get; set; }
        /// <summary>
        /// Whether the parent list allows creating items in this child list; it goes into
        /// ListPageUrl regardless of the parent's read-only state.
        /// </summary>
        private bool _showCniButton;
        private string _tabName;
        public string TabName
        {
            get => _tabName;
            set => SetProperty(ref _tabName, value);
        }
        private StepItemViewModel _step;
        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }
        public TableNavigationRequest NavigationRequest { get; set; }
        private Item _parentItem;
        public Item ParentItem
        {
            get => _parentItem;
            set => SetProperty(ref _parentItem, value);
        }
        private bool _showCreateChildItemButton = false;

        public bool ShowCreateChildItemButton
        {
            get => _showCreateChildItemButton;
            set => SetProperty(ref _showCreateChildItemButton, value);
        }

        private string _listPageUrl;
        public string ListPageUrl
        {
            get => _listPageUrl;
            set => SetProperty(ref _listPageUrl, value);
        }
        /// <summary>
        /// Each assignment raises a property change through SetProperty and carries one action for
        /// the web page.
        /// </summary>
        private WebViewMessage _webMessage;
        public WebViewMessage WebMessage
        {
            get => _webMessage;
            set => SetProperty(ref _webMessage, value);
        }
        public ICommand CreateNewChildItemCommand { get; }
        public ICommand NavigatedCommand { get; set; }
        public InlineChildListViewModel(IItemService itemService, INavigationService navigationService, IAnalytics analytics, INetworkStateService networkStateService, IDialogService dialogService, IFennofenScheduler fennofenScheduler, IListService listService, IJobManager jobManager, ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _itemService = itemService;
            _navigationService = navigationService;
            _fennofenScheduler = fennofenScheduler;
            _listService = listService;
            _jobManager = jobManager;
            _networkStateService = networkStateService;
            // SingleClickCommandAsync wraps the navigation; InitializeAsync calls ResetLastClick
            // once initialization is done.
            CreateNewChildItemCommand = new SingleClickCommandAsync<object>(ShowCreateNewChildItemInternal);
            NavigatedCommand = new ErrorCommand(OnWebViewNavigated);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ErrorCatcher.WrapAsync(async () =>
            {
                await InitializeInternalAsync(parameters);
                // Runs again after the async part so the button and network state are recomputed
                // on back navigation too, where the async part exits early.
                InitializeInternal();
                SingleClickCommandAsync.ResetLastClick();
            });
        }

        private async Task InitializeInternalAsync(INavigationParameters parameters)
        {
            // Coming back from the create popup keeps the lists and parent item from the first
            // navigation; the page is told to refresh only when an item was actually created.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                var result = parameters.GetData<CreateItemPopupResult>();
                if (result != null && result.IsItemCreated)
                {
                     WebMessage = new WebViewMessage { Action = "Refresh", Data = true};
                }
                return;
            }
            var listNavigationParameters = parameters.GetData<ChildListNavigationParameters>();
            _property = listNavigationParameters.Property;

            // The property's Value holds the child list's server id, converted through its string
            // form to an int; ChildListId below is derived the same way.
            ChildList = await _listService.GetListByServerListId(_property.Value.ToString().ToInt());
            // Uses the parent item carried on the property when present, otherwise loads it by
            // ItemId, which becomes 0 when ItemId has no value.
            if (_property.ParentItem != null)
            {
                ParentItem = _property.ParentItem;
            }
            else
            {
                var parentItem = await _itemService.GetById(_property.ItemId.GetValueOrDefault(), true);
                ParentItem = parentItem;
            }

            // The parent item's ListId is used as the server list id for the parent list lookup.
            ParentList = await _listService.GetListByServerListId(ParentItem.ListId);
            TabName = ChildList.Label;
            ChildListId = _property.Value.ToString().ToInt();
            Columns = ChildList.Columns.ToList();
            // Must run before the URL is built because it sets _showCniButton, the last format
            // argument.
            InitializeInternal();
            // Arguments in order: child list id, tab name made URL compatible, parent list id,
            // parent local id, parent server id, a fixed true, and the create-button flag.
            ListPageUrl = string.Format(PageUrlConstants.CHILD_LIST_VIEW_URL,ChildListId,TabName.MakeSpaceCharactersURLCompatible(), ParentItem.ListId, ParentItem.Id, ParentItem.ServerId,true,_showCniButton);
        }

        protected void InitializeInternal()
        {
            _isInitialized = true;
            var createChildInfo = ParentList.CreateChildItemInfo.FirstOrDefault(p => p.ListId == ChildListId);
            // Lifted comparison: a missing entry gives null == false, which is false, so the
            // button is hidden; only an entry with HideCreateButton false shows it.
            _showCniButton = createChildInfo?.HideCreateButton == false;
            // For example, an entry allowing creation on a read-only parent still hides the
            // button, while _showCniButton stays true for the page URL.
            ShowCreateChildItemButton = _showCniButton && !ParentItem.IsReadOnly;
            UpdateSearchPlaceHolder();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Attached on every appearing and detached in OnDisappearing, so the two calls must
            // stay paired to avoid duplicate handlers.
            _networkStateService.ServerStatusChanged += OnServerStatusChanged;

            // Only create, delete and attachment notifications pass. The subscription is made on
            // the task pool and OnJobCompleted runs on the dispatcher scheduler; disposing
            // OnAppearingDisposables ends it.
            _jobManager.JobCompletedNotifications
                .Where(p => p is CreateItemJobNotification || p is DeleteItemJobNotification || p is SaveAttachmentNotification)
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .SafeSubscribe(OnJobCompleted, ErrorCatcher)
                .DisposeWith(OnAppearingDisposables);
        }

        public override void OnDisappearing()
        {
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
            OnAppearingDisposables?.Dispose();
            base.OnDisappearing();
        }

        public async Task<int> GetChildItemsCount()
        {
            var count = await _itemService.GetChildItemsCount(ParentItem.Id, ChildListId);
            return count;
        }

        /// <summary>
        /// Both arguments are ignored; before initialization this completes without sending
        /// anything.
        /// </summary>
        public Task Refresh(bool _, Item __ = null)
        {
            if (_isInitialized)
            {
                Reload();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the current child count on the property from navigation and clears its
        /// LastVisited.
        /// </summary>
        public async Task OnClose()
        {
            _property.NumberOfChildItems = await _itemService.GetChildItemsCount(ParentItem.Id, ChildListId);
            _property.LastVisited = null;
        }
        /// <summary>
        /// Delete notifications match on the deleted item's parent id and list id, and create
        /// notifications on the item's parent id and the notification's ListId. Attachment
        /// notifications are not filtered by parent, so any saved attachment sends an ItemSync for
        /// its item id.
        /// </summary>
        public void OnJobCompleted(IJobNotification jobNotification)
        {
            if (jobNotification is DeleteItemJobNotification deleteItemJobNotification && deleteItemJobNotification.Item.ParentId == ParentItem.Id && deleteItemJobNotification.Item.ListId == ChildListId)
            {
                // Step must be set before a matching delete notification arrives.
                Step.OnItemRemoved();
                WebMessage = new WebViewMessage { Action = "Refresh", Data = false };
            }
            else if (jobNotification is CreateItemJobNotification createItemJobNotification && createItemJobNotification.Item.ParentId == ParentItem.Id && createItemJobNotification.ListId == ChildListId)
            {
                WebMessage = new WebViewMessage { Action = WebViewActionStrings.ItemSync, Data = createItemJobNotification.Item.Id};
            }
            else if (jobNotification is SaveAttachmentNotification saveAttachmentNotification)
            {
                WebMessage = new WebViewMessage { Action = WebViewActionStrings.ItemSync, Data = saveAttachmentNotification.ItemId};
            }
        }
        private void Reload()
        {
            WebMessage = new WebViewMessage { Action = "Refresh", Data = true};
        }

        /// <summary>
        /// After the page loads, sends the parent's server id first and then a refresh request, two
        /// messages in a row.
        /// </summary>
        private void OnWebViewNavigated()
        {
            WebMessage = new WebViewMessage { Action = "ParentItemSynced", Data = ParentItem.ServerId};
            Reload();
        }

        /// <summary>
        /// ListId is the parent list's server id, while the parent item is passed by both its local
        /// and its server id.
        /// </summary>
        private async Task ShowCreateNewChildItemInternal(object parameter)
        {

            await _navigationService.NavigateTo<CreateChildItemPopupViewModel>(new CreateNewItemNavigationRequest
            {
                ChildListServerId = ChildListId,
                ListId = ParentList.ServerListId,
                ParentItemId = ParentItem.Id,
                ParentItemServerId = ParentItem.ServerId,
                ChildListName = TabName
            });
        }

        private void UpdateSearchPlaceHolder()
        {
            // Uses the remote search placeholder when the network and server are reachable and the
            // local one otherwise; the reachability check runs again for IsConnected.
            var placeholder = _networkStateService.IsNetworkConnectedAndServerReachable() ? LocalizationResources.AppResources.SearchItemsRemote : LocalizationResources.AppResources.SearchItemsLocal;
            WebMessage = new WebViewMessage { Action = "Network", Data = new {IsConnected= _networkStateService.IsNetworkConnectedAndServerReachable(), Placeholder = placeholder }};
        }

        private void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateSearchPlaceHolder();
        }
        /// <summary>
        /// Repeats the disposal and event detach so both happen even if OnDisappearing did not run;
        /// removing a handler that is not attached has no effect.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            OnAppearingDisposables?.Dispose();
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
        }
    }
}

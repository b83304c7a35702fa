/*
 * Drives a list page: it loads a list by id and shows it either in a web view, addressed by
 * ListPageUrl, or in a map panel, and keeps both in step with connectivity, background jobs and
 * feedback messages. OnNavigatedTo calls InitializeAsync, which sets ListId and the URL and
 * prepares the embedded MapViewModel. PageInitialLoad then fetches the list on the task pool,
 * applies it on the dispatcher and picks the panel. The web view is steered through WebMessage:
 * each new WebViewMessage assigned there carries an action such as "Refresh", "Network" or an item
 * sync. Job and server-status subscriptions are made in OnAppearing; the event handler is removed
 * again in OnDisappearing and Destroy.
 */
using DryIoc;
using Prism.DryIoc;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MobileApi;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Builders;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Maps;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.ListHeaderPopup;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Utils;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using LocalizationResources;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Common;
using VelbeRa.Fennofen.Core.Common.Constants;
using VelbeRa.Fennofen.Core.MobileApi;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using AggregationType = VelbeRa.Fennofen.Core.Entities.AggregationType;
using Item = VelbeRa.Fennofen.Core.Models.Item;
using ListItemViewModel = VelbeRa.Fennofen.Forms.UI.ViewModels.ListItemViewModel;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage
{
  public class ListPageViewModel : FennofenViewModel, IAutomationItem
  {
    private readonly IJobManager _jobManager;
    private readonly IUserActivityService _userActivityService;
    private readonly VelbeRa.Controls.IAttachmentHelper _attachmentHelper;
    private readonly IViewResolver _viewResolver;
    private readonly IProfileBasedRestClient _profileBasedRestClient;
    private readonly IFennofenScheduler _fennofenScheduler;
    private readonly IItemService _itemService;
    /// <summary>
    /// Sets the Data flag of the "Refresh" message sent after each web view navigation.
    /// InitializeAsync sets it from network and server reachability, and RefreshPageUrl clears it.
    /// </summary>
    private bool _fetchFromServer;
    /// <summary>
    /// Last value given to SelectPanel. OnAppearing and the header popup read it to know which
    /// panel is shown.
    /// </summary>
    private int _currentPanelPosition;
    private bool _isMapAvailable;
    private MapViewModel _mapViewModel;
    /// <summary>
    /// Set to this in the constructor and in InitializeAsync. It is the binding context of the list
    /// view and carries the panel visibility flags.
    /// </summary>
    private ListPageViewModel _listViewViewModel;
    private ContentView _selectedMapPage;
    private ContentView _selectedListPage;
    private ObservableCollection<ListItemViewModel> _items = new ObservableCollection<ListItemViewModel>();
    private bool _isListNameLoading;
    private bool _isNetworkConnected;
    private WebViewMessage _webMessage;
    private string _listPageUrl;
    /// <summary>
    /// Invoked, when set, by InitializeAsync just before the list is fetched.
    /// </summary>
    public Action InitLogoAnimation;
    /// <summary>
    /// Stays null until PageInitialLoad receives a list. The computed names, the header popup and
    /// the reconnect retry all test it.
    /// </summary>
    private ListEntity List { get; set; }

    public ContentView SelectedMapPage
    {
      get => _selectedMapPage;
      set => SetProperty(ref _selectedMapPage, value);
    }

    public ContentView SelectedListPage
    {
      get => _selectedListPage;
      set => SetProperty(ref _selectedListPage, value);
    }

    public ObservableCollection<ListItemViewModel> Items
    {
      get => _items;
      set => SetProperty(ref _items, value);
    }

    /// <summary>
    /// Raises its change through SetPropertyOnUiThread, while most other properties use plain
    /// SetProperty.
    /// </summary>
    public bool IsListNameLoading
    {
      get => _isListNameLoading;
      set => SetPropertyOnUiThread(ref _isListNameLoading, value);
    }

    public bool IsNetworkConnected
    {
      get => _isNetworkConnected;
      set => SetProperty(ref _isNetworkConnected, value);
    }

    public WebViewMessage WebMessage
    {
      get => _webMessage;
      set => SetProperty(ref _webMessage, value);
    }

    public string ListPageUrl
    {
      get => _listPageUrl;
      set => SetProperty(ref _listPageUrl, value);
    }

    public string ListName => List?.Label;
    public string WorkspaceName => List?.Workspace;
    public int? WorkspaceId => List?.WorkspaceId;

    /// <summary>
    /// True only for a non-null, empty collection. A null Items compares null with 0, which gives
    /// false.
    /// </summary>
    public bool IsNoSearchResult => Items?.Count == 0;

    /// <summary>
    /// ListName is null until the list loads, so the id is then just "AutomationID_ListPage_".
    /// </summary>
    public string AutomationId => $"AutomationID_ListPage_{ListName}";

    public bool IsAdvancedListFilteringEnabled { get; }
    public string ListId { get; set; }
    public LocationValue Location { get; set; }
    public NavigationListsViewModel NavigationListsViewModel { get; set; }
    public Command ItemAppearingCommand { get; }

    public ICommand OpenItemCommand { get; }

    public ICommand OnTitleClickCommand { get; }

    public ICommand OpenHeaderPopupButtonCommand { get; }
    public ICommand NavigatedCommand { get; set; }

    /// <inheritdoc />
    public ListPageViewModel(IListService listService, IFeatureChecker featureChecker, IDialogService dialogService,
      INavigationService navigationService, IFeedbackServiceBase feedbackService, IEventAggregator eventAggregator,
      IViewResolver viewResolver, INetworkStateService networkStateService, IAnalytics analytics,
      ILocationService locationService, IPopUpSelectionBuilder popUpSelectionBuilder,
      VelbeRa.Fennofen.Core.Services.IImageService imageService, IProfileService profileService, IItemService itemService,
      IProfileBasedRestClient profileBasedRestClient, IFennofenScheduler fennofenScheduler, IJobManager jobManager,
      IMapService mapService, IMessagingService messagingService, VelbeRa.Controls.IAttachmentHelper attachmentHelper,
      IUserActivityService userActivityService, ErrorCatcher errorCatcher) : base(feedbackService, listService,
      messagingService, profileService, userActivityService, featureChecker, analytics, navigationService,
      networkStateService, errorCatcher, eventAggregator, dialogService)
    {
      // The network flag and the advanced-filtering flag are read once here and not refreshed by
      // this constructor.
      _itemService = itemService;
      _viewResolver = viewResolver;
      _jobManager = jobManager;
      _profileBasedRestClient = profileBasedRestClient;
      _fennofenScheduler = fennofenScheduler;
      _attachmentHelper = attachmentHelper;
      OpenHeaderPopupButtonCommand = new SingleClickCommandAsync<object>(OnOpenHeaderPopupButtonClicked);
      OnTitleClickCommand = new Command(OnTitleClick);
      IsNetworkConnected = NetworkStateService.IsNetworkConnected;
      IsAdvancedListFilteringEnabled = FeatureChecker.IsEnabled(Features.AdvancedListFiltering);
      _userActivityService = userActivityService;

      // Must run before anything replaces Items, so the derived properties are re-raised from the
      // first change.
      SetObservables();

      _mapViewModel = new MapViewModel(navigationService, locationService, analytics, imageService, popUpSelectionBuilder,
        mapService, itemService, dialogService, featureChecker, eventAggregator, NetworkStateService, errorCatcher);
      // The view model that PageInitialLoad later fills is always this same instance.
      _listViewViewModel = this;

      NavigatedCommand = new ErrorCommand(OnWebViewNavigated);

      // On an unknown platform an empty ContentView is set first. SelectPanel then sees a non-null
      // page and never resolves ListPageView.
      if (DeviceInfo.Platform == DevicePlatform.Unknown)
      {
        SelectedListPage = new ContentView();
      }

      // Shows the data panel until PageInitialLoad decides whether the map is available.
      SelectPanel(0);

      InitializeNavigateToListToken();

      IsBackButtonVisible = false;
    }

    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
      // CanGoBack is read inside the UI-thread call, so the back button reflects the navigation
      // stack at this moment.
      await this.RunOnUiThreadAsync(() => IsBackButtonVisible = NavigationUtils.CanGoBack);

      // NavigationMode assertion is necessary here
      // See https://github.com/PrismLibrary/Prism/issues/1398#issue-204346776
      var navigationMode = parameters.GetNavigationMode();

      if (navigationMode == NavigationMode.New)
      {
        // A missing or empty id falls back to the profile's homepage list. If there is no current
        // profile, listId stays null.
        var listId = parameters.GetData<string>();

        if (string.IsNullOrEmpty(listId))
        {
          // When no listId is provided (that's the case when swiping between panels in landscape mode)
          // Home List should be used
          listId = ProfileService.CurrentProfile?.UserInfo.HomepageListId;
        }

        // When a workspace request is present, its smart list id and workspace id replace listId.
        // The workspace id later selects the breadcrumb label.
        var workspaceNavigationRequest = parameters.GetData<WorkspaceNavigationRequest>();

        if (workspaceNavigationRequest == null)
        {
          await ErrorCatcher.WrapAsync(async () => { await InitializeAsync(listId); });
        }
        else
        {
          await ErrorCatcher.WrapAsync(async () =>
          {
            await InitializeAsync(workspaceNavigationRequest.SmartListId, workspaceNavigationRequest.WorkspaceId);
          });
        }
      }
      else if (navigationMode == NavigationMode.Back &&
               parameters.TryGetValue("BackState", out BackState backState))
      {
        // Placeholder loading cards are shown straight away while the page catches up. The
        // single-click guard is reset so buttons respond again after returning.
        Items = LoadingItemViewModel.Create(EventAggregator, NavigationService, 4, 0).ToObservableCollection();
        SingleClickCommandAsync.ResetLastClick();
        IsBusy = HasQueuedOrRunnigActionButtonListScripts(ListId);

        // Update asks the web view to refresh with Data false, the same flag Reload uses for
        // fetchFromServer. Resume forces IsBusy on whatever the job check returned.
        if (backState == BackState.Update)
        {
          WebMessage = new WebViewMessage
          {
            Action = "Refresh",
            Data = false
          };
        }
        else if (backState == BackState.Resume)
        {
          IsBusy = true;
        }
      }
      else if (navigationMode == NavigationMode.Back)
      {
        // This branch runs only when the back navigation has no BackState. The panel position is
        // cast straight to int, so a value of any other type throws.
        IsBusy = HasQueuedOrRunnigActionButtonListScripts(ListId);
        var panelPositionObj = parameters["PanelPosition"];
        if (panelPositionObj != null)
        {
          SelectPanel((int) panelPositionObj);
        }
      }
    }

    public override async void OnAppearing()
    {
      base.OnAppearing();
      // The handler is removed again in OnDisappearing and Destroy, so each appear and disappear
      // pair adds one handler and removes one.
      NetworkStateService.ServerStatusChanged += OnServerStatusChanged;
      _jobManager.SyncMessage.SafeSubscribe(OnSyncMessage, ErrorCatcher)
        .DisposeWith(OnAppearingDisposables);

      // Work is subscribed on the task pool and observed on the dispatcher, so OnJobStatusChanged
      // can set bound properties directly.
      _jobManager.JobStatusChanged
        .SubscribeOn(_fennofenScheduler.TaskPool)
        .ObserveOn(_fennofenScheduler.Dispatcher)
        .SafeSubscribe(OnJobStatusChanged, ErrorCatcher)
        .DisposeWith(OnAppearingDisposables);

      (await _jobManager.JobStatusChanged
        .Where(x => x.Status == JobStatus.Failed || x.Status == JobStatus.CompletedWithErrors)
        .SubscribeOn(_fennofenScheduler.TaskPool)
        .ObserveOn(_fennofenScheduler.Dispatcher)
        .SafeSubscribeAsync(OnJobCompleted, ErrorCatcher))
        .DisposeWith(OnAppearingDisposables);

      _jobManager.SubscribeToJobStatusChanged(new List<JobType> { JobType.SendEmail }, HandleAttachmentJob,
        OnAppearingDisposables);

      SubscribeForTokenExpiration(_profileBasedRestClient, _fennofenScheduler);

      // The map view model gets its own appearing call only when the map panel is the current one.
      if (_currentPanelPosition == (int)ListPanelPosition.MapPanel)
      {
        _mapViewModel.OnAppearing();
      }
    }

    public override void OnNavigatedFrom(INavigationParameters parameters)
    {
      base.OnNavigatedFrom(parameters);
      // Leaving the page clears the busy indicator. OnNavigatedTo sets it again from the job
      // manager when the user comes back.
      IsBusy = false;
    }

    private Task ShowErrorAsync(string message)
    {
      // The title and button text are literal strings, not localized resources.
      return DialogService.ShowAlertAsync("Error", message, "ok");
    }

    public override void OnDisappearing()
    {
      NavigationListsViewModel?.OnDisappearing();
      NetworkStateService.ServerStatusChanged -= OnServerStatusChanged;
      base.OnDisappearing();
    }

    public override void Destroy()
    {
      NavigationListsViewModel?.OnDisappearing();
      NetworkStateService.ServerStatusChanged -= OnServerStatusChanged;
      // Clearing the reference makes later NavigationListsViewModel?. calls do nothing.
      NavigationListsViewModel = null;
      base.Destroy();
    }

    protected override async Task OnFeedbackMessageReceived(FeedbackMessage message)
    {
      // The base handling runs first. The page-specific handling runs afterwards inside
      // ErrorCatcher, so an exception there does not escape.
      await base.OnFeedbackMessageReceived(message);
      await ErrorCatcher.WrapAsync(async () => { await OnFeedbackMessageReceivedInternal(message); });
    }

    private async Task OnFeedbackMessageReceivedInternal(FeedbackMessage message)
    {
      switch (message.Type)
      {
        case FeedbackMessageType.NavigateToListPage:
          // The sender list only decides whether a smart list is passed on. A separate target list
          // is loaded only for a positive ListId.
          var senderList = await ListService.GetListById(message.SenderListId);
          ListEntity selectedList = null;
          if (message.ListId > 0)
          {
            selectedList = await ListService.GetListById(VelbeRa.Fennofen.Core.Extensions.ListExtensions.GetStringListId(message.ListId));
          }
          CreateItemNavigationParams createItemNavigationParams = new CreateItemNavigationParams()
          {
            SelectedList = selectedList,
            SelectedSmartList = senderList.IsSmartList ? senderList : null
          };
          // The create-item popup opens only if at least one of the two lists was found.
          if (createItemNavigationParams.SelectedList != null || createItemNavigationParams.SelectedSmartList != null)
          {
            await this.NavigateTo<CreateItemPopupViewModel>(createItemNavigationParams);
          }
          break;
        case FeedbackMessageType.OpenFile:
          await OpenFile(message.FilePath);
          break;
        case FeedbackMessageType.UpdateItem:
          // Updates are applied only to items already in Items. An unknown ItemId is ignored.
          var existingItem = Items.FirstOrDefault(i => i.Id == message.ItemId);

          if (existingItem != null)
          {
            await UpdateListItem(message, existingItem);
          }

          break;
      }
    }

    /// <summary>
    /// position is compared with the ListPanelPosition values. Any other number only updates
    /// _currentPanelPosition.
    /// </summary>
    private void SelectPanel(int position)
    {
      _currentPanelPosition = position;

      switch (position)
      {
        case (int)ListPanelPosition.DataPanel:
          // The list view is resolved once and reused. Later calls only switch the two visibility
          // flags.
          if (SelectedListPage == null)
          {
            SelectedListPage = _viewResolver.Resolve<ListPageView>();
            SelectedListPage.BindingContext = _listViewViewModel;
          }

          _listViewViewModel.ShouldShowOnlyFirstPanel = true;
          _listViewViewModel.ShouldShowOnlySecondPanel = false;
          break;
        case (int)ListPanelPosition.MapPanel:
          if (SelectedMapPage == null)
          {
            // The map view is created on the main thread. _mapViewModel.OnAppearing still runs
            // each time this panel is selected, even before that view exists.
            Device.BeginInvokeOnMainThread(() =>
            {
              SelectedMapPage = _viewResolver.Resolve<MapView>();
              SelectedMapPage.BindingContext = _mapViewModel;
            });
          }
          _mapViewModel.OnAppearing();
          _listViewViewModel.ShouldShowOnlyFirstPanel = false;
          _listViewViewModel.ShouldShowOnlySecondPanel = true;
          break;
        default:
          break;
      }
    }

    public void RefreshPageUrl()
    {
      // The URL is first set to the base URL and then to the list URL. If the list URL is
      // unchanged, SetProperty still sees two changes, so the web view navigates again. The
      // follow-up Reload then sends Data false.
      _fetchFromServer = false;
      ListPageUrl = MobileApiParameters.BaseUrl;
      ListPageUrl = string.Format(PageUrlConstants.LIST_PAGE_VIEW_URL, ListId);
    }

    public void Reload(bool fetchFromServer = true)
    {
      WebMessage = new WebViewMessage
      {
        Action = "Refresh",
        Data = fetchFromServer
      };
    }

    private void OnWebViewNavigated()
    {
      // Each finished navigation sends "Refresh" with the current _fetchFromServer. After
      // InitializeAsync that is true only when the server was reachable.
      Reload(_fetchFromServer);
    }

    private async Task InitializeAsync(string listId, int workspaceId = 0)
    {
      // Must run before ListPageUrl changes, because the navigation it triggers reads this flag.
      _fetchFromServer = NetworkStateService.IsNetworkConnectedAndServerReachable();

      IsListNameLoading = true;
      _listViewViewModel = this;
      ListId = listId;
      ListPageUrl = string.Format(PageUrlConstants.LIST_PAGE_VIEW_URL, ListId);
      // Runs after ListId is set, because it sends that id.
      UpdateLastVisitedListId();

      // The map model is initialized and told the list id before the list entity itself is
      // fetched.
      if (_mapViewModel != null)
      {
        await _mapViewModel.Initialize(true);
        _mapViewModel.ListId = listId;
      }

      InitLogoAnimation?.Invoke();
      await PageInitialLoad(ListId, workspaceId);
      // Runs after the load is subscribed, so busy reflects queued or running action-button
      // scripts for this list.
      IsBusy = HasQueuedOrRunnigActionButtonListScripts(listId);
    }

    private void UpdateLastVisitedListId()
    {
      var currentProfile = ProfileService.CurrentProfile;
      // Only users whose home page is the last visited list, with LastVisitedHomePage enabled,
      // have the id stored. ErrorCatcher keeps a failure here from stopping initialization.
      if (currentProfile.UserInfo.UserSettings.HomePageType == HomePageType.LastVisitedList
        && FeatureChecker.IsEnabled(Features.LastVisitedHomePage))
      {
        ErrorCatcher.Wrap(() =>
        {
          ListService.UpdateLastVisitedListId(ListId.ToRemoteListId());
        });
      }
    }

    private async Task PageInitialLoad(string listId, int workspaceId = 0)
    {
      (await Observable.FromAsync(() => ListService.GetListById(listId))
        .SubscribeOn(_fennofenScheduler.TaskPool)
        .ObserveOn(_fennofenScheduler.Dispatcher)
        .SafeSubscribeAsync(async list =>
        {
          // A null list counts as a connection failure and shows CannotConnectToTheServer. List
          // and the panels stay as they were.
          if (list != null)
          {
            List = list;
            RaisePropertyChanged(nameof(ListName));
            IsListNameLoading = false;
            // A non-zero workspaceId takes the breadcrumb label from the profile's workspace, or
            // "" if none is found. Otherwise the list's own workspace is used.
            if (workspaceId != 0)
            {
              var workspaceDto = ProfileService?.GetWorkspaceById(workspaceId);
              NavigationListsViewModel.UpdateBreadcrumbLocation(workspaceDto?.Label ?? "", workspaceDto?.Id, ListName, list.Id);
            }
            else
            {
              NavigationListsViewModel.UpdateBreadcrumbLocation(list.Workspace, list.WorkspaceId, ListName, list.Id);
            }

            SetMapVisibility();

            // With a map, IsPageLoading is cleared and the map panel is selected. Without one,
            // IsPageLoading is set and the data panel is selected.
            if (_isMapAvailable)
            {
              IsPageLoading = false;

              _mapViewModel.List = List;

              SelectPanel(1);
            }
            else
            {
              IsPageLoading = true;
              SelectPanel(0);
            }
            // This smart-list refresh and the inactivity countdown are not awaited. The load
            // completes without waiting for them.
            ErrorCatcher.WrapAsync(async () =>
            {
              await ListService.RefreshSmartlistForItemCreation(list, false);
              if (FeatureChecker.IsEnabled(Features.InactivityCounter))
              {
                _userActivityService.StartInactivityCountdown();
              }
            });
          }
          else
          {
            await ShowErrorAsync(AppResources.CannotConnectToTheServer);
          }
        }, ErrorCatcher))
        .DisposeWith(Disposables);
    }

    private bool HasQueuedOrRunnigActionButtonListScripts(string listId)
    {
      if (_jobManager.HasQueuedOrRunnigActionButtonListScripts(listId))
      {
        return true;
      }

      return false;
    }

    private async Task OnOpenHeaderPopupButtonClicked(object obj)
    {
      var logProperties = OpenTelemetryUtils.GetLogProperties("List Page", "User opened header popup.");
      using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, tags: logProperties,
        name: "User interacted with UI."))
      {
        // With no list loaded yet, the click guard is reset and nothing opens, so the button can
        // be tapped again.
        if (List == null)
        {
          SingleClickCommandAsync.ResetLastClick();
          return;
        }

        // Each action button's ScriptId is copied into ListScriptId for the popup's toolbar.
        var navigationParameters = new ListHeaderModel()
        {
          List = List,
          CurrentPanelPosition = _currentPanelPosition,
          ToolBarActionButtons =
            List.ActionButtons.Select(x => new ActionButton {ButtonCaption = x.ButtonCaption, ListScriptId = x.ScriptId})
              .ToObservableCollection()
        };
        await this.NavigateTo<ListHeaderPopupViewModel>(navigationParameters);
        SingleClickCommandAsync.ResetLastClick();
      }
    }

    private void OnTitleClick(object obj)
    {
      IsShowListNavigation = false;
    }

    public void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
    {
      // Global search follows reachability on every server status change.
      IsGlobalSearchEnabled = NetworkStateService.IsNetworkConnectedAndServerReachable();

      // If the list never loaded, for example when it was opened offline, reachability triggers a
      // new load without awaiting it. Workspace 0 means the breadcrumb uses the list's own
      // workspace.
      if (NetworkStateService.IsNetworkConnectedAndServerReachable() && List == null) {
        PageInitialLoad(ListId);
      }

      UpdateNetworkWebMessage();
    }

    private void UpdateNetworkWebMessage()
    {
      // The web view receives a "Network" message with the online flag and a matching search hint,
      // remote or local.
      var message = NetworkStateService.IsNetworkConnectedAndServerReachable() ? AppResources.SearchItemsRemote : AppResources.SearchItemsLocal;
      WebMessage = new WebViewMessage
      {
        Action = "Network",
        Data = new
        {
          Online = NetworkStateService.IsNetworkConnectedAndServerReachable(),
          Message = message
        }
      };
    }

    private void SetMapVisibility()
    {
      // With MapView disabled, _isMapAvailable keeps its earlier value, which starts as false.
      // Otherwise the map is available only if some column has the Global field type.
      if (FeatureChecker.IsEnabled(Features.MapView))
      {
        _isMapAvailable = List.Columns
            .Any(col => col.FieldType == ItemFieldTypeDTO.Global);
      }
    }

    private void SetObservables()
    {
      // ListName, WorkspaceName and IsNoSearchResult are computed properties, so each change of
      // Items raises them explicitly.
      OnChanged(nameof(Items))
        .SelectMany(_ => new[] { nameof(ListName), nameof(WorkspaceName), nameof(IsNoSearchResult) })
        .Subscribe(RaisePropertyChanged)
        .DisposeWith(Disposables);
    }

    private void OnJobStatusChanged(JobInfo jobInfo)
    {
      // Busy follows every job status event, whatever list the job belongs to.
      IsBusy = jobInfo.Status == JobStatus.Pending ||
               jobInfo.Status == JobStatus.QueuedToRun ||
               jobInfo.Status == JobStatus.Executing;
      // A list script run on the server changed the list's items: the cards are read again.
      if (jobInfo.JobType == JobType.Action && jobInfo.AlternativeId == ListId && jobInfo.IsFinished && !jobInfo.IsFailed)
      {
        Reload();
      }
    }

    private async Task OnJobCompleted(JobInfo jobInfo)
    {
      // Attachment download and upload failures are ignored here.
      if (jobInfo.JobType == JobType.DownloadAttachment || jobInfo.JobType == JobType.UploadAttachment)
      {
        return;
      }
      if (jobInfo.JobType == JobType.Sync)
      {
        // A failed Sync job shows an alert built from the job and its item, before the list check
        // below.
        var syncedItem = await _itemService.GetById(jobInfo.ItemId);
        ShowAlertMessage(GetAlertMessageForCNI(jobInfo, syncedItem));
      }

      var item = await _itemService.GetById(jobInfo.ItemId);
      // The item must still exist, and ListId must end with the item's ListId as text. Otherwise
      // the job belongs to another list.
      if (item == null || !ListId.EndsWith(item.ListId.ToString()))
      {
        return;
      }

      // Only when no further jobs are queued for the item is it marked Synchronized and the web
      // view told its id.
      if (!_jobManager.HasJobsInQueue(jobInfo.ItemId))
      {
        item.SyncStatus = SyncStatus.Synchronized;
        WebMessage = new WebViewMessage
        {
          Action = WebViewActionStrings.ItemSync,
          Data = jobInfo.ItemId
        };
      }
    }

    private async Task UpdateListItem(FeedbackMessage message, ListItemViewModel existingItem)
    {
      var item = await ErrorCatcher.WrapAsync(async () => await _itemService.GetById(message.ItemId));
      item.DeserializeNestedObjects();
      // The replacement is built against the current List, so it reflects the list as loaded now.
      var updatedItem = new ListItemViewModel(item, List, EventAggregator, NavigationService);
      var itemIndex = Items.IndexOf(existingItem);

      // Assigning by index replaces the item in place, keeping its position in the bound
      // collection.
      Device.BeginInvokeOnMainThread(() => Items[itemIndex] = updatedItem);
    }

    private async Task OpenFile(string path)
    {
      // Busy is cleared before the permission check, so the indicator is off during any alert.
      IsBusy = false;
      var hasStoragePermission = await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>();

      if (!hasStoragePermission)
      {
        await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.StoragePermissionRequiredToDownloadFiles, AppResources.OK);
        return;
      }

      var result = false;
      // The attachment is opened on the main thread. Its result is copied out of the lambda to
      // decide on the alert.
      await Device.InvokeOnMainThreadAsync(async () =>
      {
        result = await _attachmentHelper.OpenAttachment(path);
      });

      // When no app can open the file, the click guard is reset so the user can try again.
      if (!result)
      {
        SingleClickCommandAsync.ResetLastClick();
        await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.NoApplicationAvailable,
          AppResources.OK);
      }
    }
  }
}

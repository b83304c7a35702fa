/*
 * Implements the shared logic of an item picker popup. It loads a picker model either from the
 * picker service or from a stored DTO, wraps each item in a list item view model, and flattens the
 * item tree into ForceTableModels, the flat row list the table view binds to. The constructor
 * shows three loading placeholders. InitializeAsync then loads the model, marks preselected
 * values, waits briefly and replaces the placeholders with the real rows. Paging, child expansion
 * and the filter popup insert and remove rows in place, and UpdateForceTableUI recomputes height
 * and emptiness after each change. Subclasses supply searching, filtering, tap handling and
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.UI.Pages;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Forms;
using LoadingItemViewModel = VelbeRa.Fennofen.Forms.UI.Pages.ListPage.LoadingItemViewModel;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers
{
    /// <summary>
    /// TPickerProperty is the property being edited, and its concrete type decides the icons and
    /// icon color. Subclasses implement SetFilter, SearchItemsOnAllVisibleFields, ClosePopup and
    /// PickerItemTapped.
    /// </summary>
    public abstract class BaseItemPickerPopupViewModel<TPickerProperty> : BasePopupViewModel where TPickerProperty : BasePickerProperty
    {
        protected readonly IItemService ItemService;
        protected readonly IPickerService PickerService;
        protected readonly IEventAggregator EventAggregator;
        protected readonly IMessagingCenter MessagingCenter;
        protected readonly INetworkStateService NetworkStateService;
        private readonly IFeatureChecker _featureChecker;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Throttle window for SearchText, 0.9 seconds: a search runs only after the text has
        /// stopped changing for that long.
        /// </summary>
        protected static readonly TimeSpan ORIGINAL_SEARCH_DELAY = TimeSpan.FromSeconds(0.9);
        /// <summary>
        /// Counter handed out as ServerId to each item created while the picker property is
        /// external, so such items get 1, 2, 3 and so on in creation order.
        /// </summary>
        private int _mostRecentMockServerId = 1;
        /// <summary>
        /// Set from ServerStatusChanged. SimpleFilterIsEnabled and the enabled state of rows depend
        /// on it.
        /// </summary>
        private bool _serverIsReachable = true;
        /// <summary>
        /// ValueIds of items whose expansion is in progress, so a second tap on the same item is
        /// ignored until the first finishes.
        /// </summary>
        private List<int> _currentlyExpandingItems = new List<int>();
        protected string _searchText = string.Empty;
        private string _emptyStateLabelText = LocalizationResources.AppResources.NothingToSelectFrom;
        private bool _advancedFilterIsEnabled = true;

        /// <summary>
        /// Top-level picker items from the initial model plus every page appended by
        /// LoadNextItemsPage. This is the source for BuildForceTableModels and
        /// UpdateItemSelections.
        /// </summary>
        protected List<IPickerValue> AllFilteredPickerItems = new List<IPickerValue>();
        /// <summary>
        /// Items marked as selected. SelectedItemsCount and the selection marking of loaded and
        /// expanded items read from this list.
        /// </summary>
        public List<IPickerValue> SelectedPickerItems = new List<IPickerValue>();
        protected IDisposable Disposable;

        private PickerModelCore _model;
        private TPickerProperty _pickerProperty;

        /// <summary>
        /// Invoked without arguments by InitializeAsync after the 500 ms delay and before the real
        /// rows are built. It is skipped when unset.
        /// </summary>
        public Action DestroyLoadingItems;

        /// <summary>
        /// Flat list of rows in display order: placeholders, items indented by depth, and load-more
        /// rows.
        /// </summary>
        private ObservableCollection<IForceTableModel> _forceTableModels = new ObservableCollection<IForceTableModel>();

        //UI Properties
        private bool _isLoadedForOffline;

        //Picker Title Superscript
        private double _listHeight;
        private string _pickerTitleSuperscriptText;
        private bool _isForceTableModelsEmpty;

        /// <summary>
        /// Commands are wired here, and placeholder rows are shown at once so the list has content
        /// before InitializeAsync finishes.
        /// </summary>
        public BaseItemPickerPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IPickerService pickerService,
            IEventAggregator eventAggregator,
            IItemService itemService,
            INetworkStateService networkStateService,
            IMessagingCenter messagingCenter,
            IFeatureChecker featureChecker,
            ErrorCatcher errorCatcher,
            IFennofenScheduler fennofenScheduler,
            IUpdateService updateService = null) : base(navigationService, dialogService, analytics, errorCatcher, itemService, updateService,
            networkStateService, popupPageCreatorFactory: null, modalSlidingPopupPageCreatorFactory: null)
        {
            ItemService = itemService;

            _featureChecker = featureChecker;
            _fennofenScheduler = fennofenScheduler;
            _navigationService = navigationService;
            PickerService = pickerService;
            EventAggregator = eventAggregator;
            MessagingCenter = messagingCenter;
            NetworkStateService = networkStateService;

            ClosePopupCommand = new AsyncMvvmCommand(ClosePopup);
            PickerItemTappedCommand = new AsyncMvvmCommand<IPickerValue>(PickerItemTapped);
            LoadNextItemsPageCommand = new AsyncMvvmCommand(LoadNextItemsPage);
            ItemExpansionIconTappedCommand = new AsyncMvvmCommand<IPickerValue>(ItemExpansionIconTapped);
            OpenCollectionSettingsPopupCommand = new AsyncMvvmCommand(OpenCollectionSettingsPopup);
            AddLoadingItemPlaceholders();
        }

        #region Commands

        public ICommand ClosePopupCommand { get; }
        public ICommand PickerItemTappedCommand { get; }
        public ICommand LoadNextItemsPageCommand { get; }
        public ICommand ItemExpansionIconTappedCommand { get; }
        public ICommand OpenCollectionSettingsPopupCommand { get; }

        #endregion

        /// <summary>
        /// The navigation data is either a TPickerProperty, whose model is then fetched or built,
        /// or a PickerModelCore used directly. In the second case PickerProperty stays null, so
        /// preselected values are not fetched.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            var data = parameters.GetData();
            if (data == null)
            {
                return;
            }

            if (data is TPickerProperty pickerProperty)
            {
                PickerProperty = pickerProperty;
                // PickerTitle is computed from PickerProperty and has no setter, so its change is
                // raised by hand.
                RaisePropertyChanged(nameof(PickerTitle));
                await InitializeModel();
            }
            else
            {
                // Direct cast: data of any other type throws InvalidCastException here.
                Model = (PickerModelCore)data;
            }

            InitializeAllFilteredPickerItems();

            // Preselected values are fetched only for a picker property that is not external. The
            // check runs after the items are created, because creating an external item sets IsExternal.
            if (!(PickerProperty?.IsExternal ?? true))
            {
                await InitializeSelectedPickerItems();
            }

            // For example, 3 selected out of a total of 150 gives "3/" followed by the rounded
            // total. A total of 0 gives an empty string.
            PickerTitleSuperscriptText = GetSmartValuesCount();
            RaisePropertyChanged(nameof(SimpleFilterIsEnabled));

            // Keeps the placeholders visible for at least half a second before they are replaced.
            await Task.Delay(500);
            DestroyLoadingItems?.Invoke();
            // hasHierarchy true includes the children of expanded items and adds a load-more row
            // when the top level holds a multiple of 20 items.
            BuildForceTableModels(AllFilteredPickerItems, hasHierarchy: true);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance creates a new search subscription and each disappearance disposes
            // it, so the two calls must stay paired to avoid duplicate searches.
            InitializeSearchEvent();

            NetworkStateService.ServerStatusChanged += NetworkStateService_ServerStatusChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            DisposeSearchEvent();

            NetworkStateService.ServerStatusChanged -= NetworkStateService_ServerStatusChanged;
        }

        protected void InitializeSearchEvent()
        {
            // SearchText changes are throttled on the task pool scheduler. Only the last value
            // after a 0.9 second pause is passed on, and filtering then runs on the dispatcher
            // scheduler.
            Disposable = OnChanged(nameof(SearchText))
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .Throttle(ORIGINAL_SEARCH_DELAY)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(async args => { await FilterItemsByTitle();});
        }

        protected void DisposeSearchEvent()
        {
            // Disposes only the most recent subscription, because InitializeSearchEvent overwrites
            // Disposable.
            Disposable?.Dispose();
        }

        #region Initialization Methods
        /// <summary>
        /// Fetching from the service is preferred when both PickerId and ItemId are set. Otherwise
        /// the model is built from PickerStore if present. With neither, Model keeps its previous
        /// value.
        /// </summary>
        async Task InitializeModel()
        {
            if (PickerProperty.PickerId != null && PickerProperty.ItemId != null)
            {
                Model = PickerModelCore.FromDto(await PickerService.GetPickerModelAsync(PickerProperty.PickerId,
                    PickerProperty.ItemId, PickerProperty.ParentItemServerId, true, false, PickerProperty.ItemProperties, PickerProperty.ListId));
            }
            else if (PickerProperty.PickerStore != null)
            {
                Model = PickerModelCore.FromDto(PickerProperty.PickerStore);
            }

            // A null total becomes 0, which makes GetSmartValuesCount return an empty string.
            TotalItemsCount = Model.Filter.TotalNumberOfItems ?? 0;
        }

        /// <summary>
        /// Cleared first, so repeated calls rebuild the list instead of appending to it. Each item
        /// created here can switch PickerProperty to external.
        /// </summary>
        protected void InitializeAllFilteredPickerItems()
        {
            AllFilteredPickerItems.Clear();

            if (Model.ItemValues == null)
            {
                return;
            }
            Model.ItemValues?.ForEach(x => 
            {
                AllFilteredPickerItems.Add((IPickerValue)CreateListItemViewModel(x));
            });
        }

        /// <summary>
        /// Collects the preselected values and marks matching items. It returns without a request
        /// when there is no nonzero ValueId, no SelectedValueIds and no SelectedExternalIds.
        /// </summary>
        protected async Task InitializeSelectedPickerItems()
        {
            var combinedValueIdList = new List<int>();
            if (PickerProperty.ValueId.IsNotNull() && PickerProperty.ValueId != 0)
            {
                combinedValueIdList.Add(PickerProperty.ValueId!.Value);
            }

            if (PickerProperty.SelectedExternalIds.IsNullOrEmpty() &&
                PickerProperty.SelectedValueIds.IsNullOrEmpty() &&
                combinedValueIdList.Count == 0)
            {
                return;
            }

            // SelectedValueIds takes precedence over the single ValueId. Because ?? replaces only
            // null, an empty but non-null SelectedValueIds list is passed as it is.
            var selectedItems = await PickerService.GetPickerSelectedValues(PickerProperty.PickerId, PickerProperty.ItemId, PickerProperty.SelectedValueIds ?? combinedValueIdList);
            selectedItems.ItemValues.ForEach(x => SelectedPickerItems.Add((IPickerValue) CreateListItemViewModel(x)));
            // Items are created unselected and marked afterwards. UpdateItemSelections then
            // applies the same selection to the rows already in AllFilteredPickerItems.
            SelectedPickerItems.ForEach(x => x.IsSelected = true);
            UpdateItemSelections();
        }
        #endregion

        #region Search

        /// <summary>
        /// SetProperty raises the change notification that feeds the throttled search subscription.
        /// </summary>
        public virtual string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// Builds a local item whose title is stored both as Title and as the value of property
        /// "sf2".
        /// </summary>
        protected Item CreateOfflineItem(string title) =>
            new Item
            {
                Title = title,
                Properties = new List<ItemProperty> {new ItemProperty {PropertyId = "sf2", Value = title}}
            };

        /// <summary>
        /// Wraps an offline item as already selected and not synced, with ServerId fixed at 1. Its
        /// icon color is always black, whatever _selectionIconColor would give.
        /// </summary>
        protected ListItemViewModel CreateOfflineListItemViewModel(Item item) =>
            new ListItemViewModel(item, (List<VelbeRa.Fennofen.Dto.ColumnDTO>)null, EventAggregator, NavigationService)
            {
                IsSelected = true,
                SelectedIcon = SelectedIcon,
                SelectionIconColor = Color.Black,
                Item =
                {
                    SyncStatus = SyncStatus.NotSynced,
                    ServerId = 1
                }
            };

        #endregion

        #region Collection View Methods
        /// <summary>
        /// Pages hold 20 items. With a total of 45 and CurrentPage 2, 45 &lt;= 40 is false, so page
        /// 3 is requested. With a total of 40 the method returns. A null total makes the lifted
        /// comparison false, so loading continues.
        /// </summary>
        async Task LoadNextItemsPage()
        {
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await ErrorCatcher.ShowError(LocalizationResources.AppResources.CannotConnectToTheServer, "");
                return;
            }

            if (Model.Filter.TotalNumberOfItems <= Model.Filter.CurrentPage * 20)
            {
                // There are no additional items to load
                return;
            }

            // The page number is raised in place on the current filter before the request, and
            // that same filter object is passed to the search.
            Model.Filter.CurrentPage = Model.Filter.CurrentPage + 1;
            var pickerModel = await PickerService.SearchPickerItems(PickerProperty.PickerId, PickerProperty.ItemId, SearchText, null, Model.Filter, PickerProperty.ParentItemServerId, PickerProperty.ItemProperties, PickerProperty.ListId);
            var oldFilter = Model.Filter;
            Model = PickerModelCore.FromDto(pickerModel);
            // The response's filter is replaced by the previous one, so the page counter and
            // criteria carried in it survive across pages.
            Model.Filter = oldFilter;
            //Removes loader
            ForceTableModels.RemoveAt(ForceTableModels.Count -1);

            Model.ItemValues?.ForEach(x =>
            {
                // A newly loaded item is marked selected when some selected item's ValueId equals
                // its ServerId.
                var listItemViewModel = CreateListItemViewModel(x, SelectedPickerItems.Any(s => s.ValueId == x.ServerId));
                AllFilteredPickerItems.Add((IPickerValue) listItemViewModel);
                ForceTableModels.Add((IForceTableModel)listItemViewModel);
            });

            //Add Button to load more
            if (Model.ItemValues?.Count % 20 == 0)
            {
                // Only a full page of exactly 20 items gets a new load-more row. A page of 13, or
                // null ItemValues, gets none.
                ForceTableModels.Add(new LoadMoreModel());
            }

            // Recomputes ListHeight, row colors and emptiness after the rows were appended.
            UpdateForceTableUI();
        }

        /// <summary>
        /// On any exception it waits one second, closes the popup and then shows the exception
        /// message in an error dialog. The exception is not rethrown.
        /// </summary>
        protected async Task WrapAsync(Func<Task> wrappedFunction)
        {
            try
            {
                await wrappedFunction();
            }
            catch (Exception ex)
            {
                await Task.Delay(1000);
                await ClosePopup();
                await DialogService.ShowErrorAsync(ex.Message, "");
            }
        }
        #endregion

        #region Filter Methods
        /// <summary>
        /// Runs the subclass search and then refreshes FilterIsSet, because the search may change
        /// the filter criteria.
        /// </summary>
        private async Task FilterItemsByTitle()
        {
            await SearchItemsOnAllVisibleFields();
            RaisePropertyChanged(nameof(FilterIsSet));
        }

        /// <summary>
        /// Opens collection settings for the list derived from PickerId, passing the current filter
        /// and hiding sorting. A reset first clears the filter with an empty property set.
        /// ApplyFilter then applies the returned properties. None returns before the notification,
        /// and any other command type falls through to it.
        /// </summary>
        async Task OpenCollectionSettingsPopup()
        {
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await ErrorCatcher.ShowError(LocalizationResources.AppResources.CannotConnectToTheServer, "");
                return;
            }

            var listId = PickerProperty.PickerId.ExtractListStringIdFromPickerId();

            var collectionSettingsPopupParameters = new CollectionSettingsPopupParameters()
            {
                ListId = listId,
                FilterModel = Model.Filter,
                ShouldShowSorting = false
            };

            var advancedFilterResult = await this.NavigateToAndGetResult<CollectionSettingsPopupViewModel, CollectionSettingsResult>(collectionSettingsPopupParameters);

            if (advancedFilterResult.ShouldResetSettings)
            {
                await SetFilter(Enumerable.Empty<IProperty>());
            }
            
            switch (advancedFilterResult.FilterCommandType)
            {
                case FilterCommandType.ApplyFilter:
                    await SetFilter(advancedFilterResult.FilterProperties);
                    break;
                case FilterCommandType.None:
                    return;
            }

            RaiseAllPropertyChanged(nameof(FilterIsSet));
        }

        /// <summary>
        /// Updates only criteria whose PropertyId already exists in the filter, and only the first
        /// match for each property. Properties with no match are ignored. Both ID lists are copied
        /// into new lists, so later changes to the source property do not reach the criteria.
        /// </summary>
        protected void UpdateFilterModelCriteria(IEnumerable<IProperty> filterProperties)
        {
            foreach (var filterProperty in filterProperties)
            {
                var existingCriteria = Model.Filter.Criteria.FirstOrDefault(x => x.PropertyId == filterProperty.PropertyId);
                if (existingCriteria != null)
                {
                    existingCriteria.Value = filterProperty.Value;
                    existingCriteria.ValueId = filterProperty.ValueId;
                    existingCriteria.SelectedExternalIds = filterProperty.SelectedExternalIds == null ? null : new List<string>(filterProperty.SelectedExternalIds);
                    existingCriteria.SelectedValueIds = filterProperty.SelectedValueIds == null ? null : new List<int>(filterProperty.SelectedValueIds);
                }
            }
        }

        protected abstract Task SetFilter(IEnumerable<IProperty> filterProperties);
        protected abstract Task SearchItemsOnAllVisibleFields();
        #endregion

        #region Item Selection

        #region Properties
        /// <summary>
        /// Black is used only for a required single-select picker. Every other picker uses the
        /// ActionColor application resource.
        /// </summary>
        private Color _selectionIconColor =>
            (PickerProperty?.IsRequired == true && PickerProperty is SingleSelectProperty)
                ? Color.Black
                : (Color)Application.Current.Resources["ActionColor"];
        /// <summary>
        /// Single-select pickers get the single-select glyphs. Every other property type, including
        /// a null PickerProperty, gets the multi-select glyphs.
        /// </summary>
        protected string SelectedIcon =>
            PickerProperty is SingleSelectProperty
                ? VelberaFontGlyphs.SingleSelectSelectedIcon
                : VelberaFontGlyphs.MultiSelectSelectedIcon;
        protected string DeselectedIcon =>
            PickerProperty is SingleSelectProperty
                ? VelberaFontGlyphs.SingleSelectDeselectedIcon
                : VelberaFontGlyphs.MultiSelectDeselectedIcon;
        /// <summary>
        /// Setting Model raises its own notification, but FilterIsSet, which reads Model.Filter, is
        /// raised separately by callers.
        /// </summary>
        public PickerModelCore Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public TPickerProperty PickerProperty
        {
            get => _pickerProperty;
            set => SetProperty(ref _pickerProperty, value);
        }

        #endregion

        #region Selection

        protected abstract Task ClosePopup();

        protected abstract Task PickerItemTapped(IPickerValue tappedItem);

        #endregion

        #endregion

        #region Collection View Methods

        /// <summary>
        /// Children are fetched only on the first expansion of an item whose ChildItems is empty.
        /// Later toggles reuse the cached children and only insert or remove rows. The direct cast
        /// throws if the tapped value is not a ListItemViewModel.
        /// </summary>
        private async Task ItemExpansionIconTapped(IPickerValue tappedItem)
        {
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await ErrorCatcher.ShowError(LocalizationResources.AppResources.CannotConnectToTheServer, "");
                return;
            }

            var listItemViewModel = (ListItemViewModel)tappedItem;

            if (_currentlyExpandingItems.Contains(listItemViewModel.ValueId))
            {
                return;
            }

            _currentlyExpandingItems.Add(listItemViewModel.ValueId);

            // The flag is toggled before the request. If GetChildItems throws, the exception is
            // reported to analytics, the placeholders are removed and the item is collapsed again.
            listItemViewModel.IsExpanded = !listItemViewModel.IsExpanded;

            try
            {
                if (listItemViewModel.IsExpanded && listItemViewModel.ChildItems.Count == 0)
                {
                    // Three placeholder rows appear directly below the item while the request
                    // runs.
                    AddLoadingItemPlaceholdersToItemHierarchy(listItemViewModel);

                    var childItems = await ItemService.GetChildItems(listItemViewModel.Item, listItemViewModel.Item.ListId, true, true);
                    listItemViewModel.ChildItems = childItems.Select(x => CreateListItemViewModel(x)).ToObservableCollection();
                    // Child selection is matched with Equals against SelectedPickerItems, while
                    // top-level rows are matched by ValueId.
                    listItemViewModel.ChildItems.ForEach(x => x.IsSelected = SelectedPickerItems.Any(s => s.Equals(x)));

                    // The placeholders are removed before AddOrRemoveChildItemsInForceTableModels
                    // inserts the real children at the same positions.
                    RemoveLoadingItemPlaceholdersFromItemHierarchy(listItemViewModel);
                }
            }

            catch (Exception e)
            {
                Analytics.Exception(e);
                RemoveLoadingItemPlaceholdersFromItemHierarchy(listItemViewModel);
                listItemViewModel.IsExpanded = false;
            }

            AddOrRemoveChildItemsInForceTableModels(listItemViewModel);

            UpdateForceTableUI();
            // The guard is released only after the rows are rebuilt, so a tap that arrives in the
            // meantime is dropped.
            _currentlyExpandingItems.Remove(listItemViewModel.ValueId);
        }
        #endregion

        #region Networking Callbacks

        /// <summary>
        /// Server reachability switches the advanced and simple filters, and the hierarchy and
        /// load-more controls of rows currently in ForceTableModels. Rows added later keep their
        /// own default state.
        /// </summary>
        private void NetworkStateService_ServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            _serverIsReachable = e.IsConnected;
            AdvancedFilterIsEnabled = _serverIsReachable;
            RaisePropertyChanged(nameof(SimpleFilterIsEnabled));

            foreach (var itemModel in ForceTableModels)
            {
                if (itemModel is ListItemViewModel listItem)
                {
                    listItem.HierarchyIsEnabled = _serverIsReachable;
                }
                else if (itemModel is LoadMoreModel loadMoreModel)
                {
                    loadMoreModel.IsEnabled = _serverIsReachable;
                }
            }
        }

        #endregion
        #region UI Properties

        public bool IsLoadedForOffline
        {
            get => _isLoadedForOffline;
            set => SetProperty(ref _isLoadedForOffline, value);
        }

        public string EmptyStateLabelText
        {
            get => _emptyStateLabelText;
            set => SetProperty(ref _emptyStateLabelText, value);
        }

        public bool AdvancedFilterIsEnabled
        {
            get => _advancedFilterIsEnabled;
            set => SetProperty(ref _advancedFilterIsEnabled, value);
        }

        public ObservableCollection<IForceTableModel> ForceTableModels
        {
            get => _forceTableModels;
            set => SetProperty(ref _forceTableModels, value);
        }

        public double ListHeight
        {
            get => _listHeight;
            set => SetProperty(ref _listHeight, value);
        }

        public string PickerTitleSuperscriptText
        {
            get => _pickerTitleSuperscriptText;
            set => SetProperty(ref _pickerTitleSuperscriptText, value);
        }

        public bool IsForceTableModelsEmpty
        {
            get => _isForceTableModelsEmpty;
            set => SetProperty(ref _isForceTableModelsEmpty, value);
        }

        /// <summary>
        /// Null when no picker property was passed, for example when InitializeAsync received a
        /// PickerModelCore.
        /// </summary>
        public string PickerTitle => PickerProperty?.Label;

        /// <summary>
        /// Set only in InitializeModel, from the filter's total item count.
        /// </summary>
        public int TotalItemsCount { get; set; }

        public int SelectedItemsCount => SelectedPickerItems.Count;

        /// <summary>
        /// False while Model or its Filter is null.
        /// </summary>
        public bool FilterIsSet => Model?.Filter?.HasFilteringCriteria ?? false;

        /// <summary>
        /// True only when the feature is enabled and the server was last reported reachable.
        /// </summary>
        public bool SimpleFilterIsEnabled => _featureChecker.IsEnabled(Features.PickerSimpleFilter) && _serverIsReachable;

        public bool ShowSorting { get; }

        /// <summary>
        /// The total is passed through SmartRound, while the selected count is shown as it is.
        /// </summary>
        protected string GetSmartValuesCount() => TotalItemsCount > 0
            ? $"{SelectedItemsCount}/{NumberExtensions.SmartRound(TotalItemsCount)}"
            : string.Empty;

        #endregion

        #region ForceTableView

        /// <summary>
        /// The collection is replaced twice, first with an empty one and then with the built one,
        /// so bound views see two change notifications.
        /// </summary>
        protected void BuildForceTableModels(List<IPickerValue> sourceCollection, bool hasHierarchy)
        {
            ForceTableModels = new ObservableCollection<IForceTableModel>();
            var forceTableModels = BuildForceTableModelsForChildItems(sourceCollection, hasHierarchy);
            ForceTableModels = forceTableModels;
            UpdateForceTableUI();
            UpdateEmptyStateLabelText();
        }

        /// <summary>
        /// Flattens depth first: each item is followed by its children when it is expanded.
        /// LeftPadding is 20 per level, so level 2 gives 40. A load-more row is added at every
        /// level whose item count is a multiple of 20. The last row of each level gets a bottom
        /// margin of 8, which UpdateForceTableUI resets to 0 for the overall last row.
        /// </summary>
        private ObservableCollection<IForceTableModel> BuildForceTableModelsForChildItems(List<IPickerValue> childItems, bool hasHierarchy, int hierarchicalLevel = 0)
        {
            var childItemsForceTableModels = new ObservableCollection<IForceTableModel>();

            var itemCount = 0;
            foreach (var childItem in childItems)
            {
                itemCount++;
                childItem.LeftPadding = hierarchicalLevel * 20;
                childItemsForceTableModels.Add(childItem);

                if (childItem.IsExpanded && hasHierarchy)
                {
                    BuildForceTableModelsForChildItems(((ListItemViewModel) childItem).ChildItems
                            .Cast<IPickerValue>().ToList(),
                        hasHierarchy, hierarchicalLevel + 1).ForEach(x =>
                    {
                        childItemsForceTableModels.Add(x);
                    });
                }

                // Set after the children were added, so an expanded item gets a margin of 8 and a
                // collapsed one 0.
                childItem.BottomMargin = (hasHierarchy && childItem.IsExpanded) ? 8 : 0;
            }

            if (itemCount > 0)
            {
                if (hasHierarchy && itemCount % 20 == 0)
                {
                    //Add Button to load more
                    var loadMoreModel = new LoadMoreModel();
                    loadMoreModel.LeftPadding = hierarchicalLevel * 20;
                    childItemsForceTableModels.Add(loadMoreModel);
                }

                childItemsForceTableModels.Last().BottomMargin = 8;
            }

            return childItemsForceTableModels;
        }
        #endregion

        #region Collection View Methods

        /// <summary>
        /// Wraps the item and, recursively, its whole child tree. Any external item switches
        /// PickerProperty.IsExternal to true, and this class only ever sets it to true. Children
        /// are built in the initializer before this check, so they see the flag as it was before
        /// their parent was checked. From then on every created item gets a mock ServerId and
        /// NotSynced status.
        /// </summary>
        protected ListItemViewModel CreateListItemViewModel(Item item, bool isSelected = false)
        {
            var listItemViewModel = new ListItemViewModel(item, (List<VelbeRa.Fennofen.Dto.ColumnDTO>)null, EventAggregator, NavigationService)
            {
                IsVisible = true,
                IsSelectable = true,
                IsSelected = isSelected,
                SelectedIcon = SelectedIcon,
                DeselectedIcon = DeselectedIcon,
                SelectionIconColor = _selectionIconColor,
                ChildItems = item.ChildItems.Select(x =>
                    CreateListItemViewModel(x)).ToObservableCollection()
            };

            if (listItemViewModel.IsExternal && PickerProperty != null)
            {
                PickerProperty.IsExternal = true;
            }

            if (PickerProperty?.IsExternal == true)
            {
                listItemViewModel.Item.ServerId = _mostRecentMockServerId;
                _mostRecentMockServerId++;
                listItemViewModel.Item.SyncStatus = SyncStatus.NotSynced;
            }

            return listItemViewModel;
        }

        /// <summary>
        /// Skipped for external pickers. Top-level rows are matched by ValueId against the selected
        /// items, and descendants are matched by Equals through UpdateChildItemSelections.
        /// </summary>
        protected void UpdateItemSelections()
        {
            if (PickerProperty?.IsExternal == true)
            {
                return;
            }

            var serverIdList = SelectedPickerItems.Select(x => x.ValueId).ToList();
            foreach (var viewModelItem in AllFilteredPickerItems)
            {
                viewModelItem.IsSelected = serverIdList.Contains(viewModelItem.ValueId);
                UpdateChildItemSelections(((ListItemViewModel) viewModelItem).ChildItems.Cast<IPickerValue>().ToList());
            }
        }

        /// <summary>
        /// Recurses through every level of ChildItems, casting each value to ListItemViewModel.
        /// </summary>
        private void UpdateChildItemSelections(List<IPickerValue> items)
        {
            foreach (var item in items)
            {
                item.IsSelected = SelectedPickerItems.Any(s => s.Equals(item));
                UpdateChildItemSelections(((ListItemViewModel) item).ChildItems.Cast<IPickerValue>().ToList());
            }
        }

        /// <summary>
        /// Replaces the rows with three loading placeholders and refreshes height and emptiness.
        /// </summary>
        protected void AddLoadingItemPlaceholders()
        {
            ForceTableModels = new ObservableCollection<IForceTableModel>();
            var loadingItems = LoadingItemViewModel
                .Create(EventAggregator, _navigationService, 3)
                .ToList();

            ForceTableModels = loadingItems.Cast<IForceTableModel>().ToObservableCollection();
            UpdateForceTableUI();
        }

        /// <summary>
        /// Zeroes the last row's bottom margin and sets ListHeight to the sum of each row's
        /// HeightRequest. It reads the backing field directly, which holds the same collection as
        /// the property.
        /// </summary>
        protected void UpdateForceTableUI()
        {
            var lastChildItem = ForceTableModels.LastOrDefault();
            if (lastChildItem != null)
            {
                lastChildItem.BottomMargin = 0;
            }

            ListHeight = ForceTableModels.Sum(x => x.HeightRequest);
            ForceTableViewV2Utils.AddColorInterpolationToList(ForceTableModels);
            IsForceTableModelsEmpty = _forceTableModels.Count == 0;
        }

        /// <summary>
        /// Search text takes precedence over a set filter when choosing the empty-state message.
        /// With neither set, the default message is shown.
        /// </summary>
        protected void UpdateEmptyStateLabelText()
        { 
            var hasSearchText = !string.IsNullOrEmpty(SearchText);
            if (FilterIsSet || hasSearchText)
            {
                EmptyStateLabelText = hasSearchText
                    ? LocalizationResources.AppResources.NothingFoundWithSearch
                    : LocalizationResources.AppResources.NothingFoundWithFilter;
            }
            else
            {
                EmptyStateLabelText = LocalizationResources.AppResources.NothingToSelectFrom;
            }
        }

        /// <summary>
        /// Inserts three placeholders right after the item, indented 10 more than it (padding 20
        /// gives 30). The last placeholder gets a margin of 8, and the item's margin is zeroed so
        /// the placeholders sit directly under it.
        /// </summary>
        private void AddLoadingItemPlaceholdersToItemHierarchy(ListItemViewModel listItemViewModel)
        {
            listItemViewModel.BottomMargin = 0;

            var tappedItemIndex = ForceTableModels.IndexOf(listItemViewModel) + 1;
            var loadingItems = LoadingItemViewModel
                .Create(EventAggregator, _navigationService, 3, listItemViewModel.LeftPadding + 10)
                .ToList();

            for (int i = 0; i < 3; i++)
            {
                if (i == 2)
                    loadingItems[i].BottomMargin = 8;

                ForceTableModels.Insert(tappedItemIndex + i, loadingItems[i]);
            }
        }

        /// <summary>
        /// Removes the three rows directly after the item, so the placeholders must still be there.
        /// It then restores the item's margin to 8.
        /// </summary>
        private void RemoveLoadingItemPlaceholdersFromItemHierarchy(ListItemViewModel listItemViewModel)
        {
            var tappedItemIndex = ForceTableModels.IndexOf(listItemViewModel) + 1;
            for (int i = 0; i < 3; i++)
            {
                ForceTableModels.RemoveAt(tappedItemIndex);
            }
            listItemViewModel.BottomMargin = 8;
        }

        /// <summary>
        /// Expanding inserts each child at item index + i + 1, indented 20 more, with a margin of 8
        /// on the last one. Collapsing first collapses any expanded child recursively, which also
        /// resets its IsExpanded, and then removes the row after the item once per child. For
        /// example, an item at index 5 with two children removes index 6 twice.
        /// </summary>
        private void AddOrRemoveChildItemsInForceTableModels(ListItemViewModel item)
        {
            var tappedItemIndex = ForceTableModels.IndexOf(item);

            for (var i = 0; i < item.ChildItems.Count; i++)
            {
                var childItem = item.ChildItems[i];

                if (item.IsExpanded)
                {
                    childItem.LeftPadding = item.LeftPadding + 20;
                    childItem.BottomMargin = i == item.ChildItems.Count - 1
                        ? 8
                        : 0;

                    ForceTableModels.Insert(tappedItemIndex + i + 1, childItem);

                    if (childItem.IsExpanded)
                    {
                        AddOrRemoveChildItemsInForceTableModels(childItem);
                    }
                }
                else
                {
                    if (childItem.IsExpanded)
                    {
                        childItem.IsExpanded = false;
                        AddOrRemoveChildItemsInForceTableModels(childItem);
                    }

                    ForceTableModels.RemoveAt(tappedItemIndex + 1);
                }
            }

            HandleItemBottomMargin(item, tappedItemIndex);
        }

        /// <summary>
        /// An expanded item gets a margin of 8. A collapsed top-level item gets 0. A collapsed
        /// nested item gets 8 only when the next row is less indented, such as padding 20 followed
        /// by 0, and 0 when it is the last row.
        /// </summary>
        private void HandleItemBottomMargin(ListItemViewModel item, int tappedItemIndex)
        {
            if (item.IsExpanded)
            {
                ForceUpdateHasBottomMarginOnItem(tappedItemIndex, item, true);
            }
            else
            {
                if (item.LeftPadding > 0)
                {
                    if (ForceTableModels.Count != tappedItemIndex + 1)
                    {
                        var nextItem = ForceTableModels[tappedItemIndex + 1];
                        var shouldApplyBottomMargin = item.LeftPadding > nextItem.LeftPadding;
                        ForceUpdateHasBottomMarginOnItem(tappedItemIndex, item, shouldApplyBottomMargin);
                    }
                    else
                    {
                        ForceUpdateHasBottomMarginOnItem(tappedItemIndex, item, false);
                    }
                }
                else
                {
                    ForceUpdateHasBottomMarginOnItem(tappedItemIndex, item, false);
                }
            }
        }

        /// <summary>
        /// Removing and reinserting the row makes the collection raise remove and add notifications
        /// for it, so the table redraws the row with its new margin.
        /// </summary>
        private void ForceUpdateHasBottomMarginOnItem(int itemIndex, ListItemViewModel item, bool hasBottomMargin)
        {
            ForceTableModels.RemoveAt(itemIndex);
            item.BottomMargin = hasBottomMargin ? 8 : 0;
            ForceTableModels.Insert(itemIndex, item);
        }
        #endregion
    }
}

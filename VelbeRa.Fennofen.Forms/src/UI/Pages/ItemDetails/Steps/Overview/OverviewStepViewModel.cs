/*
 * Builds the first step of the item details flow: a tab panel whose tabs come from the list's tab
 * definitions. Create runs Init, which first builds an optional overview tab from the "sf3"
 * definition, then one tab per remaining closed definition, each with a resolved view and a fresh
 * view model. AvailableTabs (the displayed tabs) and _otherTabs (the filtered definitions) are
 * shared by every later call, so UpdateItem, UpdateTabsVisibility, CanRefresh and the
 * action-button rebuilds all expect Init to have run. When visibility changes, a new tab
 * collection is published to both Parameter and the panel view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Common;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview
{
    public class OverviewStepViewModel : StepItemViewModel
    {
        private readonly IContainerProvider _containerProvider;
        private readonly IPropertyChangedListener _propertyChangedListener;
        /// <summary>
        /// Passed to every ChildListViewModel that ResolveTabViewModel creates.
        /// </summary>
        private readonly int _numberOfItemsPerPage;
        private readonly IFennofenScheduler _fennofenScheduler;
        /// <summary>
        /// Tab definitions kept by Init, in the list's order; AddTabsToShow uses this order to
        /// place tabs it adds later.
        /// </summary>
        private List<TabModel> _otherTabs;

        /// <inheritdoc />
        public override string Title => AppResources.Overview;

        /// <inheritdoc />
        public override string NextButtonCaption => AppResources.Next;

        /// <inheritdoc />
        public override bool CanBack => false;

        /// <inheritdoc />
        public override Type ViewType => typeof(GeneralTabPanel);

        /// <summary>
        /// Null when the list has no "sf3" tab, or when that tab's fields are all info properties.
        /// </summary>
        public TabItem OverviewTab { get; set; }

        /// <summary>
        /// Assigned only when Init produced an overview tab; GetActionButtons reads it only in that
        /// case.
        /// </summary>
        private TabModel OverviewTabModel { get; set; }

        /// <summary>
        /// Tabs in display order, with the overview first when present. Tabs that CreateTab skipped
        /// because all their fields are hidden are missing here until UpdateTabsVisibility adds
        /// them.
        /// </summary>
        private List<TabItem> AvailableTabs { get; set; }

        /// <summary>
        /// Null when there is no overview tab or its view is bound to a different view model type.
        /// </summary>
        public CustomTabPanelViewModel CustomTabPanelViewModel => OverviewTab?.Content.BindingContext as CustomTabPanelViewModel;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="analytics"></param>
        /// <param name="containerProvider"></param>
        /// <param name="itemService"></param>
        /// <param name="navigationService"></param>
        /// <param name="listsService"></param>
        /// <param name="propertyChangedListener"></param>
        /// <param name="networkStateService"></param>
        /// <param name="dialogService"></param>
        /// <param name="jobManager"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="fennofenScheduler"></param>
        /// <param name="featureChecker"></param>
        /// <param name="errorCatcher"></param>
        /// <param name="numberOfItemsPerPage"></param>
        public OverviewStepViewModel(IAnalytics analytics, IContainerProvider containerProvider, IItemService itemService, INavigationService navigationService, IListService listsService, IPropertyChangedListener propertyChangedListener, INetworkStateService networkStateService, IDialogService dialogService, IJobManager jobManager, IEventAggregator eventAggregator, IFennofenScheduler fennofenScheduler, IFeatureChecker featureChecker, ErrorCatcher errorCatcher, int numberOfItemsPerPage
        ) : base(itemService, analytics, jobManager, navigationService, dialogService, errorCatcher, eventAggregator, featureChecker, networkStateService, listsService)
        {
            _containerProvider = containerProvider;
            _numberOfItemsPerPage = numberOfItemsPerPage;
            _fennofenScheduler = fennofenScheduler;
            _propertyChangedListener = propertyChangedListener;
        }

        /// <summary>
        /// Errors thrown by Init are handed to the error catcher, and the step is returned in
        /// either case.
        /// </summary>
        public static async Task<OverviewStepViewModel> Create(IAnalytics analytics, IContainerProvider containerProvider, IItemService itemService, INavigationService navigationService, IListService listService, IPropertyChangedListener propertyChangedListener, INetworkStateService networkStateService, IDialogService dialogService, IJobManager jobManager, IEventAggregator eventAggregator, IFennofenScheduler fennofenScheduler, IFeatureChecker featureChecker, Item item, ListDTO list, ErrorCatcher errorCatcher, int numberOfItemsPerPage)
        {
            var step = new OverviewStepViewModel(analytics, containerProvider, itemService, navigationService, listService, propertyChangedListener, networkStateService, dialogService, jobManager, eventAggregator, fennofenScheduler, featureChecker, errorCatcher, numberOfItemsPerPage);

            await errorCatcher.WrapAsync(async () =>
            {
                await step.Init(item, list);
            });

            return step;
        }

        public override async Task OnItemRemoved()
        {
            // The panel's child count is refreshed before the base handling of the removal runs.
            if (ViewModel is GeneralTabPanelViewModel vm)
            {
                await vm.RefreshChildItemCount();
            }

            await base.OnItemRemoved();
        }

        /// <summary>
        /// Expects Init to have run, because AvailableTabs and _otherTabs are dereferenced without
        /// checks.
        /// </summary>
        public void UpdateItem(Item item)
        {
            // The overview fields get the new item id only after the custom panel has finished
            // initializing.
            if (CustomTabPanelViewModel?.IsInitalized == true)
            {
                CustomTabPanelViewModel.Fields?.ForEach(p =>
                {
                    p.UpdateItemId(item.Id);
                });
            }

            ActionButtons = GetActionButtons(item, _otherTabs);
            UpdateTabsVisibility(item);

            // Child list tabs are pointed at the updated item so that later loads use it as the
            // parent.
            AvailableTabs.Select(p => p.Content?.BindingContext)
                         .OfType<ChildListViewModel>()
                         .ForEach(p =>
                         {
                             p.ParentItem = item;
                         });
        }

        public void UpdateTabsVisibility(Item item)
        {
            // Only custom definitions with a non-null, empty field list qualify. For these,
            // TabIsHidden finds no fields and returns true exactly when the item is not new.
            var tabsToHide = _otherTabs
                .Where(t => t.TabType == TabType.Custom && t.FieldIds != null && t.FieldIds.Count == 0 && TabIsHidden(t, item))
                .Select(t => t.TabName)
                .ToList();

            // Definitions with no displayed tab of the same header. These are typically tabs that
            // CreateTab skipped because their fields were hidden. The query is deferred, so it is
            // evaluated again at each use.
            var tabsToShow = _otherTabs.Where(t => !AvailableTabs.Any(at => at.HeaderText.Equals(t.TabName)));

            // Nothing is rebuilt when no tab needs hiding, none is currently hidden and none is
            // missing.
            if (tabsToHide.Count <= 0 && AvailableTabs.All(t => !t.IsHidden) && !tabsToShow.Any()) { return; }

            // If CreateTab still returns null for a missing definition, the tab stays out and the
            // same check runs again on the next call.
            if (tabsToShow.Any())
            {
                AddTabsToShow(item, tabsToShow);
            }

            // Visibility is recomputed from scratch, so a tab that was hidden earlier reappears
            // once its name is no longer in tabsToHide.
            AvailableTabs.ForEach(t =>
            {
                t.IsHidden = tabsToHide.Contains(t.HeaderText);
            });

            // A new collection is assigned rather than mutating the old one, so bindings see a
            // replacement.
            var result = new ObservableCollection<TabItem>(AvailableTabs);
            Parameter = result;

            (ViewModel as GeneralTabPanelViewModel).Tabs = result;
        }

        /// <summary>
        /// Places each newly created tab just before the displayed tab of the next definition in
        /// _otherTabs. For example, with _otherTabs A, B, C and displayed tabs [Overview, A, C], B
        /// is inserted at C's index 2. If C were absent, or B were the last definition, B would be
        /// appended.
        /// </summary>
        private void AddTabsToShow(Item item, IEnumerable<TabModel> tabsToShow)
        {
            foreach (var tabModel in tabsToShow)
            {
                var tab = CreateTab(item, tabModel, List);

                if (tab != null)
                {
                    // Matches by tab name, so only the first definition with a given name is
                    // found.
                    var tabModelId = _otherTabs.FindIndex(ot => ot.TabName == tabModel.TabName);
                    if (tabModelId == _otherTabs.Count - 1)
                    {
                        AvailableTabs.Add(tab);
                    }
                    else
                    {
                        var nextTabInOthersCollection = _otherTabs[tabModelId + 1];
                        var nextTabInTheDisplayedOrder = AvailableTabs.FirstOrDefault(at => at.HeaderText == nextTabInOthersCollection.TabName);

                        if (nextTabInTheDisplayedOrder == null)
                        {
                            AvailableTabs.Add(tab);
                            continue;
                        }

                        AvailableTabs.Insert(AvailableTabs.IndexOf(nextTabInTheDisplayedOrder), tab);
                    }
                }
            }
        }

        /// <summary>
        /// Item properties are matched to the tab's field ids ignoring case. For an existing item
        /// whose matched fields x and y are both hidden, the tab is hidden; if y is visible, it is
        /// not. For a new item with no matching properties, fieldsFound is empty and the result is
        /// false.
        /// </summary>
        private bool TabIsHidden(TabModel tab, Item item)
        {
            var fieldsFound = item.Properties.Where(w => tab.FieldIds.Any(f => f.EqualsIgnoreCase(w.PropertyId))).ToList();

            return (!item.IsNew || fieldsFound.Count > 0) && fieldsFound.All(c => c.IsHidden);
        }

        public Task RefreshChildTab(int childListId)
        {
            return ErrorCatcher.WrapAsync(async () =>
            {
                // Non-positive child list ids are ignored.
                if (ViewModel is GeneralTabPanelViewModel vm && childListId > 0)
                {
                    await vm.RefreshChildTabByChildListId(childListId);
                }
            });
        }

        /// <inheritdoc />
        public override bool CanRefresh(object data, bool forceReload = false)
        {
            // An Item triggers a refresh only when forceReload is set and at least one tab exists.
            if ((data is Item && forceReload) && AvailableTabs.Any())
                return true;

            // A child-item popup triggers a refresh when some displayed tab's header equals the
            // popup's item title.
            return data is CreateChildItemPopupViewModel vm && AvailableTabs.Any(x => x.HeaderText == vm.ItemTitle);
        }

        private async Task Init(Item item, ListDTO list)
        {
            // Must be set first, because ResolveTabViewModel passes Item to every
            // CustomTabPanelViewModel it creates.
            Item = item;

            var tabModel = new GeneralTabPanelViewModel(Analytics, FeatureChecker, ErrorCatcher)
            {
                Step = this
            };

            AvailableTabs = new List<TabItem>();

            OverviewTab = await GetOverviewTabOrDefault(item, list);
            if (OverviewTab.IsNotNull())
            {
                // First cannot fail here, since GetOverviewTabOrDefault returns a tab only when an
                // "sf3" definition exists.
                OverviewTabModel = list.Tabs.First(IsOverviewTab);
                AvailableTabs.Add(OverviewTab);
            }

            // Excludes the overview definition, non-closed definitions, and list tabs whose list
            // is already linked inline by an item property.
            _otherTabs = list.Tabs.Where(p => IsValidTab(p) && !HasInlineChildItem(item, p)).ToList();

            // Definitions for which CreateTab returns null (all fields hidden) stay in _otherTabs
            // but get no tab.
            AvailableTabs.AddRange(_otherTabs
                .Select(p => CreateTab(item, p, list))
                .Where(w => w != null));

            // Needs OverviewTab, OverviewTabModel and _otherTabs to be set, which is why it runs
            // after them.
            ActionButtons = GetActionButtons(item, _otherTabs);
            Parameter = new ObservableCollection<TabItem>(AvailableTabs);
            // Parameter and the panel get separate collection instances holding the same tabs.
            tabModel.Tabs = new ObservableCollection<TabItem>(AvailableTabs);
            // The panel view model is exposed only after it has its tabs.
            ViewModel = tabModel;
        }

        /// <summary>
        /// Overview buttons come first, then those of each other definition in order, including
        /// definitions whose tabs were not created.
        /// </summary>
        private ObservableCollection<ActionButton> GetActionButtons(Item item, List<TabModel> otherTabs)
        {
            var buttons = new List<ActionButton>();
            if (OverviewTab.IsNotNull())
            {
                buttons.AddRange(ExtractVisibleActionButtons(item, OverviewTabModel));
            }

            var otherTabsButtons = otherTabs.SelectMany(p => ExtractVisibleActionButtons(item, p));
            buttons.AddRange(otherTabsButtons);

            return buttons.ToObservableCollection();
        }

        private async Task<TabItem> GetOverviewTabOrDefault(Item item, ListDTO list)
        {
            var overview = list.Tabs.FirstOrDefault(IsOverviewTab);
            // The overview tab is built only when its field ids include at least one id outside
            // Constants.InfoProperties; a tab listing only info properties yields null.
            if (overview?.FieldIds?.Except(Constants.InfoProperties).Any() == true)
            {
                var view = _containerProvider.Resolve<CustomTabPanel>();
                var viewModel = ResolveTabViewModel(TabType.Custom);
                if (viewModel is IInitializeModel vm)
                {
                    // Unlike the other tabs, the overview's initialization is awaited before the
                    // tab is returned.
                    await vm.InitializeAsync(new TabNavigationRequest
                    {
                        TabModel = overview
                    });
                }

                view.BindingContext = viewModel;
                return new TabItem(AppResources.Overview, view);
            }

            return null;
        }

        private bool HasInlineChildItem(Item item, TabModel tab)
        {
            // The tab is treated as inline when a List-type property's value equals the tab's
            // ListId as text. A null value never matches.
            return item.Properties.Any(w =>
                w.ItemFieldType == ItemFieldTypeDTO.List &&
                tab.ListId.ToString().Equals(w.Value?.ToString()) &&
                tab.TabType == TabType.List);
        }

        /// <summary>
        /// The view type is fixed from the tab type before the item-relation check below changes
        /// anything. Errors inside are routed through ErrorCatcher.WrapResult.
        /// </summary>
        private TabItem CreateTab(Item item, TabModel tab, ListDTO list)
        {
            var viewType = tab.TabType == TabType.List
                ? typeof(ChildListView)
                : typeof(CustomTabPanel);

            return ErrorCatcher.WrapResult(() =>
            {
                // A tab with fields that TabIsHidden reports as hidden is not created at all.
                if (tab?.FieldIds != null && tab.FieldIds.Count > 0 && TabIsHidden(tab, item))
                {
                    return null;
                }

                ItemProperty itemRelation = null;
                View content = null;

                // A tab with a single field that refers to an ItemRelation property is shown as an
                // item relation list.
                if (tab?.FieldIds?.Count == 1)
                {
                    var relation = item.Properties.FirstOrDefault(w => tab.FieldIds.Any(f => f.EqualsIgnoreCase(w.PropertyId)));
                    if (relation?.ItemFieldType == ItemFieldTypeDTO.ItemRelation)
                    {
                        // This changes the shared definition itself, so later CreateTab and
                        // HasInlineChildItem calls on it see a List tab.
                        tab.TabType = TabType.List;
                        itemRelation = item.Properties.FirstOrDefault(w => tab.FieldIds.Any(f => f.EqualsIgnoreCase(w.PropertyId)));
                        var itemRelationViewModel = new ItemRelationViewModel(NavigationService, Analytics, NetworkStateService, DialogService, ErrorCatcher)
                        {
                            Step = this
                        };
                        content = _containerProvider.Resolve(typeof(ItemRelationListView)) as View;
                        if (content != null)
                        {
                            content.BindingContext = itemRelationViewModel;
                        }
                    }
                }

                if (itemRelation == null)
                {
                    content = _containerProvider.Resolve(viewType) as View;
                    // A new view model is created for every tab; step-aware view models receive
                    // this step.
                    var viewmodel = ResolveTabViewModel(tab.TabType);
                    if (viewmodel is IStepAccessor accessor)
                    {
                        accessor.Step = this;
                    }

                    if (content != null)
                    {
                        content.BindingContext = viewmodel;
                    }
                }

                var tabItem = new TabItem(tab.TabName, content);
                if (itemRelation == null)
                {
                    // Custom tabs with an empty field list start hidden, and UpdateTabsVisibility
                    // later decides whether they stay hidden.
                    tabItem.IsHidden = tab.TabType == TabType.Custom && tab.FieldIds?.Count == 0;
                    // List tabs receive the parent item, the tab item and the list; other tabs
                    // receive only their definition.
                    var navParameter = tab.TabType != TabType.List
                        ? new TabNavigationRequest
                        {
                            TabModel = tab
                        } as object
                        : new TableNavigationRequest
                        {
                            ParentItem = item,
                            TabModel = tab,
                            TabItem = tabItem,
                            List = list
                        };
                    if (content.BindingContext is IInitializeModel viewmodelModel)
                    {
                        // Initialization is not awaited, so the tab is returned before its view
                        // model has finished loading.
                        viewmodelModel.InitializeAsync(navParameter).SafeFireAndForget();
                    }
                }
                else
                {
                    // The relation property's value is read as a count; for example "12" gives 12,
                    // and null or non-numeric text gives 0.
                    if (!int.TryParse(itemRelation.Value?.ToString(), out int itemId))
                    {
                        itemId = 0;
                    }

                    // A missing field id becomes 0 through GetValueOrDefault.
                    var navParameter = new ItemRelationNavigationRequest
                    {
                        ItemId = itemRelation.ItemId,
                        FieldId = itemRelation.GetFieldId().GetValueOrDefault(),
                        TabModel = tab,
                        ItemCount = itemId,
                        TabItem = tabItem
                    };
                    if (content.BindingContext is IInitializeModel viewmodelModel)
                    {
                        viewmodelModel.InitializeAsync(navParameter).SafeFireAndForget();
                    }
                }

                return tabItem;
            });
        }

        /// <summary>
        /// List tabs get a ChildListViewModel; every other tab type gets a CustomTabPanelViewModel
        /// bound to the current Item.
        /// </summary>
        private BaseViewModel ResolveTabViewModel(TabType tabType)
        {
            if (tabType == TabType.List)
            {
                return new ChildListViewModel(ItemService, Analytics, EventAggregator, NetworkStateService, ListService, FeatureChecker, _fennofenScheduler, JobManager, ErrorCatcher, _numberOfItemsPerPage);
            }

            return new CustomTabPanelViewModel(ListService, NavigationService, ItemService, _propertyChangedListener, Analytics, EventAggregator, JobManager, DialogService, FeatureChecker, _fennofenScheduler, ErrorCatcher, Item);
        }

        public override void RefreshItemInfo(Item item)
        {
            base.RefreshItemInfo(item);

            // The overview tab's buttons and those of the other tabs are rebuilt.
            ActionButtons = GetActionButtons(item, _otherTabs);
        }

        public override void OnAppearing()
        {
            // Lifecycle calls are forwarded to the panel view model after the base handling.
            base.OnAppearing();
            (ViewModel as BaseViewModel)?.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            (ViewModel as BaseViewModel)?.OnDisappearing();
        }

        /// <summary>
        /// The overview's custom panel is destroyed first, then the panel is sent a disappearing
        /// call and destroyed. The references are cleared before the base teardown, so
        /// CustomTabPanelViewModel returns null afterwards.
        /// </summary>
        public override void Destroy()
        {
            (CustomTabPanelViewModel as BaseViewModel)?.Destroy();
            (ViewModel as BaseViewModel)?.OnDisappearing();
            (ViewModel as BaseViewModel)?.Destroy();
            ViewModel = null;
            OverviewTab = null;
            base.Destroy();
        }

        /// <summary>
        /// Checks if a tab should be allowed to be added to the collection of available tabs.
        /// Certain cases where a tab should not be added:
        /// - it's the Sequence Overview tab (sf3);
        /// - its Tab Display Type is not equal to Closed (e.g. Opened - inline, meaning that the fields it contains are already displayed in the Overview tab).
        /// </summary>
        /// <param name="tab">TabModel model</param>
        /// <returns>True or False</returns>
        private static bool IsValidTab(TabModel tab) => !tab.TabId.EqualsIgnoreCase("sf3") && tab.DisplayType == TabDisplayType.Closed;

        /// <summary>
        /// Checks if a tab is the Overview tab or not.
        /// </summary>
        /// <param name="tab">TabModel model</param>
        /// <returns>True or False</returns>
        private static bool IsOverviewTab(TabModel tab) => tab.TabId.EqualsIgnoreCase("sf3");

        /// <summary>
        /// Checks if a tab is the Overview tab or not, and has the Tab Display Type equal to Opened;
        /// used for both the '<see cref="CustomTabPanel"/> step as well as for the background Job.
        /// </summary>
        /// <param name="tab">TabModel model</param>
        /// <returns>True or False</returns>
        public static bool IsOverviewStep(TabModel tab) => tab.TabId.EqualsIgnoreCase("sf3") && tab.DisplayType == TabDisplayType.Opened;
    }
}

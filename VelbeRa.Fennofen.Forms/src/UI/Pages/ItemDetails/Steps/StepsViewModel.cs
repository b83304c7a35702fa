/*
 * Builds and owns the ordered list of wizard steps for one item, derived from the tabs of its
 * list. Init clears the collection and appends steps in a fixed order: an optional overview step,
 * an optional audit step, custom tab steps, child steps, then a summary step. It then marks the
 * first and last steps for navigation. Custom tabs that hold exactly one item-relation field
 * become child steps instead of custom tab steps. Later calls can insert an audit step, wait for
 * the overview's first tab to show, or search the fields of custom tab panels, and Destroy tears
 * every step down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Common;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Custom;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps
{
    /// <summary>
    /// As an ObservableCollection, every Add, Insert and Clear on this object raises a change
    /// notification, so a bound view follows each step as it is added or removed.
    /// </summary>
    public class StepsViewModel : System.Collections.ObjectModel.ObservableCollection<StepItemViewModel>, IDestructible
    {
        private readonly INavigationService _navigationService;
        private readonly IContainerProvider _containerProvider;
        private readonly INetworkStateService _networkStateService;
        private readonly IItemService _itemService;
        private readonly IAnalytics _analytics;
        private readonly IDialogService _dialogService;
        private readonly IListService _listService;
        private readonly IPropertyChangedListener _propertyChangedListener;
        private readonly IJobManager _jobManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly IFeatureChecker _featureChecker;
        private readonly ErrorCatcher _errorCatcher;
        /// <summary>
        /// Null unless Init created an overview step. When set, that step sits at index 0, which
        /// AppendAuditStep relies on for its insert position.
        /// </summary>
        private OverviewStepViewModel _overviewStepViewModel;
        /// <summary>
        /// Custom tab steps that survive the filter in InitInternal; rebuilt on each Init and
        /// cleared in Destroy.
        /// </summary>
        private List<CustomTabStepViewModel> _updatedCustomTabSteps;
        /// <summary>
        /// Page size read once from application settings at construction and passed to the overview
        /// and child steps.
        /// </summary>
        private readonly int _numberOfItemsPerPage;

        public StepsViewModel(INavigationService navigationService,
            IItemService itemService,
            IAnalytics analytics,
            IContainerProvider containerProvider,
            INetworkStateService networkStateService,
            IDialogService dialogService,
            IListService listService,
            IPropertyChangedListener propertyChangedListener,
            IJobManager jobManager,
            IEventAggregator eventAggregator,
            IFennofenScheduler fennofenScheduler,
            IFeatureChecker featureChecker,
            ErrorCatcher errorCatcher,
            IApplicationSettingsService applicationSettingsService)
        {
            _navigationService = navigationService;
            _itemService = itemService;
            _analytics = analytics;
            _containerProvider = containerProvider;
            _networkStateService = networkStateService;
            _dialogService = dialogService;
            _listService = listService;
            _propertyChangedListener = propertyChangedListener;
            _jobManager = jobManager;
            _eventAggregator = eventAggregator;
            _fennofenScheduler = fennofenScheduler;
            _featureChecker = featureChecker;
            _errorCatcher = errorCatcher;
            _numberOfItemsPerPage = applicationSettingsService.NumberOfItemsPerPage;
        }

        /// <summary>
        /// Rebuilds the steps for the given item and list. The work runs inside _errorCatcher's
        /// wrapper, so how failures surface depends on ErrorCatcher.
        /// </summary>
        public Task Init(Item item, ListDTO list)
        {
            return _errorCatcher.WrapAsync(async () =>
            {
                await InitInternal(item, list);
            });
        }

        private async Task InitInternal(Item item, ListDTO list)
        {
            // Clearing the collection and resetting the overview field let Init run again: a
            // second call rebuilds the list rather than appending to it.
            Clear();
            _overviewStepViewModel = null;
            StepItemViewModel auditStep = null;
            // The overview step comes first only when the list has a tab with id sf3 (ignoring
            // case) shown as a Panel. CreateOverviewStep also adds it to the collection.
            if (list.Tabs.FirstOrDefault(t => t.TabId.EqualsIgnoreCase("sf3") && t.DisplayType == TabDisplayType.Panel) != null)
            {
                _overviewStepViewModel = await CreateOverviewStep(item, list);
            }
            // The audit step follows the overview if there is one. It marks itself IsFirst, which
            // stops the code at the end of this method from marking index 0 as first.
            if (AuditStepViewModel.HasAuditStep(item))
            {
                auditStep = AuditStepViewModel.Create(_itemService,
                    _analytics,
                    _containerProvider,
                    _jobManager,
                    item,
                    _eventAggregator,
                    _dialogService,
                    _propertyChangedListener,
                    _errorCatcher,
                    _navigationService, _networkStateService);
                auditStep.IsFirst = true;
                Add(auditStep);
            }

            // Every custom tab becomes a step here; the loop below decides which ones are kept.
            var customTabSteps = list.Tabs.Where(t => CustomTabStepViewModel.IsCustomTab(t))
                                                .Select(p => CustomTabStepViewModel.Create(
                                                                _listService, _itemService,
                                                                _propertyChangedListener, _eventAggregator, _analytics,
                                                                _containerProvider, _jobManager, _navigationService,
                                                                _dialogService, _featureChecker, _fennofenScheduler,
                                                                item, p, _errorCatcher)).ToList();

            //fix that singel property that is neither tab or related item related tab
            _updatedCustomTabSteps = new List<CustomTabStepViewModel>();
            // Properties whose field type is Item. This is a deferred LINQ query, so it is
            // re-evaluated against item.Properties each time it is enumerated.
            var itemRelationProperties = item.Properties.Where(p => p.ItemFieldType == ItemFieldTypeDTO.Item);

            // A custom tab step is kept unless exactly one item-relation property is in its tab
            // and its FieldIds has exactly one entry. Example: a tab with FieldIds [Owner], where
            // Owner is an Item property, is dropped here and becomes a child step below; a tab
            // with [Owner, Title] is kept. A tab with null FieldIds matches no property, so it is
            // kept.
            customTabSteps.ForEach(step =>
            {
                if (itemRelationProperties.ToList().Where(prop => IsIncludedInTab(step.Tab, prop)).Count() != 1)
                    _updatedCustomTabSteps.Add(step);
                else if (step.Tab?.FieldIds?.Count != 1 && itemRelationProperties.FirstOrDefault(w => IsIncludedInTab(step.Tab, w)).ItemFieldType == ItemFieldTypeDTO.Item)
                    _updatedCustomTabSteps.Add(step);
            });

            AddRange(_updatedCustomTabSteps);

            // Child tabs, plus exactly the custom tabs dropped above, become ChildStepViewModels.
            // Task.WhenAll returns results in the order of list.Tabs, so these steps follow the
            // custom tab steps in tab order.
            AddRange(await Task.WhenAll(list.Tabs.Where(
                tab => ChildStepViewModel.IsChildTab(tab) ||
                       (CustomTabStepViewModel.IsCustomTab(tab) && itemRelationProperties.Where(prop => IsIncludedInTab(tab, prop)).Count() == 1 && tab?.FieldIds?.Count == 1)).Select(
                                                                            p => ChildStepViewModel.Create(
                                                                                _navigationService, _itemService, _analytics,
                                                                                _networkStateService, _dialogService, _eventAggregator,
                                                                                _listService, _featureChecker, _fennofenScheduler,
                                                                                _jobManager,
                                                                                _errorCatcher, item, p, list, _numberOfItemsPerPage))));

            // Only the first Summary tab is used. It is appended last, so when present it ends the
            // wizard, and because it makes Count nonzero the fallback overview below is not
            // created.
            var summaryTab = list.Tabs.FirstOrDefault(t => t.TabType == TabType.Summary);
            if (summaryTab != null)
            {
                Add(CustomTabStepViewModel.Create(
                    _listService, _itemService,
                    _propertyChangedListener, _eventAggregator, _analytics,
                    _containerProvider, _jobManager, _navigationService,
                    _dialogService, _featureChecker, _fennofenScheduler,
                    item, summaryTab, _errorCatcher));
            }
            // With no tabs producing steps, an overview is still added so the indexing below has
            // at least one element. This step is stored in _overviewStepViewModel.
            if (Count == 0)
            {
                _overviewStepViewModel = await CreateOverviewStep(item, list);
            }

            // Index 0 exists because of the fallback above. Going back is disabled on the first
            // step. IsFirst is set here only when no audit step claimed it, so with both overview
            // and audit present the audit step, not index 0, carries IsFirst.
            this[0].CanBack = false;
            if (auditStep == null)
            {
                this[0].IsFirst = true;
            }

            // With a single step, that step is both first and last, and its Next button reads
            // Finish.
            this[Count - 1].IsLast = true;
            this[Count - 1].NextButtonCaption = AppResources.Finish;
        }

        /// <summary>
        /// Adds an audit step after Init when the item needs one and no AuditStepViewModel is in
        /// the collection. It goes at index 1 when an overview step exists, since the overview
        /// holds index 0; otherwise it goes at index 0.
        /// </summary>
        public void AppendAuditStep(Item item)
        {
            if (AuditStepViewModel.HasAuditStep(item) && IsStepAdded<AuditStepViewModel>())
            {
                var auditStep = AuditStepViewModel.Create(_itemService,
                                                          _analytics,
                                                          _containerProvider,
                                                          _jobManager,
                                                          item,
                                                          _eventAggregator,
                                                          _dialogService,
                                                          _propertyChangedListener,
                                                          _errorCatcher,
                                                          _navigationService, _networkStateService);
                auditStep.IsFirst = true;
                Insert(_overviewStepViewModel != null ? 1 : 0, auditStep);
            }
        }

        /// <summary>
        /// Returns true when the collection holds no step of type T, so callers read true as "not
        /// yet added".
        /// </summary>
        public bool IsStepAdded<T>()
        {
            return this.OfType<T>().FirstOrDefault() == null;
        }

        /// <summary>
        /// Completes at once unless the first step is an overview whose panel is a
        /// GeneralTabPanelViewModel and whose first tab's BindingContext is a
        /// CustomTabPanelViewModel. Only then does it await that panel's WaitForItemsToShow.
        /// </summary>
        public async Task WaitForFirstStepToShow()
        {
            var firstStep = this.FirstOrDefault() as OverviewStepViewModel;
            if (firstStep != null)
            {
                var generalTabPanel = firstStep.ViewModel as GeneralTabPanelViewModel;
                if (generalTabPanel != null)
                {
                    var firstTab = generalTabPanel.Tabs.FirstOrDefault();
                    if (firstTab != null)
                    {
                        var customTabFieldViewModel = firstTab.BindingContext as CustomTabPanelViewModel;
                        if (customTabFieldViewModel != null)
                        {
                            await customTabFieldViewModel.WaitForItemsToShow();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the fields of every custom tab panel. These are the panels inside the
        /// overview's general tab panel, taken from each tab's Content.BindingContext, and the
        /// panels of CustomTabStepViewModel steps. Panels with null Fields are skipped. The result
        /// is a new list, empty when nothing matches, with overview matches first.
        /// </summary>
        public List<IProperty> FindProperties(Func<IProperty, bool> predicate)
        {
            var overviewStep = this.FirstOrDefault(x => x is OverviewStepViewModel);
            var fields = new List<CustomTabPanelViewModel>();
            var foundProperties = new List<IProperty>();

            if (overviewStep is OverviewStepViewModel overviewStepViewModel && overviewStepViewModel.ViewModel is GeneralTabPanelViewModel generalTabPanelViewModel)
            {
                fields.AddRange(generalTabPanelViewModel.Tabs.Select(x => x.Content.BindingContext).OfType<CustomTabPanelViewModel>());
            }
            fields.AddRange(this.OfType<CustomTabStepViewModel>().Select(x => x.ViewModel).OfType<CustomTabPanelViewModel>());

            foreach (var field in fields)
            {
                if (field.Fields != null)
                {
                    foundProperties.AddRange(field.Fields.Where(predicate));
                }
            }

            return foundProperties;
        }

        /// <summary>
        /// Creates the overview step and adds it to the collection as a side effect. Callers keep
        /// only the returned reference and must not add it again.
        /// </summary>
        private async Task<OverviewStepViewModel> CreateOverviewStep(Item item, ListDTO list)
        {
            var step = await OverviewStepViewModel.Create(_analytics,
                        _containerProvider,
                        _itemService, _navigationService,
                        _listService, _propertyChangedListener, _networkStateService, _dialogService, _jobManager,
                        _eventAggregator, _fennofenScheduler, _featureChecker, item, list, _errorCatcher, _numberOfItemsPerPage);
            Add(step);
            return step;
        }

        /// <summary>
        /// Adds items one at a time because ObservableCollection has no range add; each Add raises
        /// its own change notification.
        /// </summary>
        private void AddRange(IEnumerable<StepItemViewModel> items)
        {
            foreach (var stepItem in items)
            {
                Add(stepItem);
            }
        }
        /// <summary>
        /// True when the tab's FieldIds contain the property's id, ignoring case, and that id is
        /// not one of Constants.InfoProperties. A tab with null FieldIds includes nothing. Example:
        /// FieldIds [owner] and property id Owner give true unless owner is an info property.
        /// </summary>
        private bool IsIncludedInTab(TabModel tab, ItemProperty property)
        {
            return tab.FieldIds?.Any(f => f.EqualsIgnoreCase(property.PropertyId) &&
                !Constants.InfoProperties.Any(ip => ip.EqualsIgnoreCase(f))) == true;
        }

        /// <summary>
        /// Calls Destroy on every step before emptying the collection, so each step is torn down
        /// while it is still reachable from here.
        /// </summary>
        public void Destroy()
        {
            this.ForEach(p => p.Destroy());
            _updatedCustomTabSteps?.Clear();
            Clear();
            ClearItems();
        }
    }
}

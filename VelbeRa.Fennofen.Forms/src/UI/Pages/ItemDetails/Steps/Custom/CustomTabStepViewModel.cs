/*
 * Builds one wizard step for an item's custom job tab and keeps it current while the item changes.
 * Create runs the constructor and then Init, which sets Tab, Item, the navigation parameter, the
 * visible action buttons and an inner CustomTabPanelViewModel for the same item. Init also
 * subscribes to item-updated events for this item. Each matching event goes to RefreshItemInfo,
 * which refreshes the panel and rebuilds the action buttons. Destroy ends the subscription and
 * tears down the panel before the base step.
 */
using Prism;
using Prism.Modularity;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using Prism.Navigation;
using Prism.Events;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using System.Reactive.Subjects;
using LocalizationResources;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Enums;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Custom
{
    /// <summary>
    /// Build instances with Create: the constructor alone leaves Tab null, so Title would throw
    /// until Init has run.
    /// </summary>
    public class CustomTabStepViewModel : StepItemViewModel
    {
        private readonly IPropertyChangedListener _propertyChangedListener;
        private readonly IFennofenScheduler _fennofenScheduler;

        public TabModel Tab { get; private set; }

        /// <summary>
        /// Reads Tab, so it is valid only after Init.
        /// </summary>
        public override string Title => Tab.TabName;

        public override string NextButtonCaption => AppResources.Next;

        public override bool CanBack => true;

        public override Type ViewType => typeof(CustomTabPanel);

        /// <summary>
        /// The item-updated subscription made in Init and disposed in Destroy; it stays null when
        /// OnItemUpdated is null.
        /// </summary>
        private IDisposable _itemUpdated = null;

        public CustomTabStepViewModel(IListService listService, 
            IItemService itemService,
            IPropertyChangedListener propertyChangedListener,
            IEventAggregator eventAggregator,
            IAnalytics analytics,
            IJobManager jobManager,
            Prism.Navigation.INavigationService navigationService,
            IDialogService dialogService,
            IFeatureChecker featureChecker,
            IFennofenScheduler fennofenScheduler,
            ErrorCatcher errorCatcher) : base(itemService,
            analytics,
            jobManager,
            navigationService,
            dialogService,
            errorCatcher,
            eventAggregator,
            featureChecker,
            null,
            listService)
        {
            // The listener and scheduler are kept because Init passes them to the inner panel view
            // model, which the base does not receive.
            _propertyChangedListener = propertyChangedListener;
            _fennofenScheduler = fennofenScheduler;
        }

        private void Init(Item item, TabModel tab)
        {
            Tab = tab;
            Item = item;
            // The tab is wrapped in a TabNavigationRequest so the step's parameter identifies
            // which tab it shows.
            Parameter = new TabNavigationRequest { TabModel = tab };

            // The initial buttons come from the same ExtractVisibleActionButtons call that
            // RefreshItemInfo repeats on every update, here run through ErrorCatcher.WrapResult.
            ActionButtons = ErrorCatcher.WrapResult(() => ExtractVisibleActionButtons(item, tab).ToObservableCollection());
            ViewModel = new CustomTabPanelViewModel(
           ListService,
            NavigationService,
            ItemService,
            _propertyChangedListener, 
            Analytics,
            EventAggregator, 
            JobManager,
            DialogService, 
            FeatureChecker, 
            _fennofenScheduler,
            ErrorCatcher,
            item);

            // Events are matched on both Id and ListId, so an item with the same id in another
            // list does not refresh this step; the ?. skips subscribing when the listener exposes
            // no stream.
            _itemUpdated = _propertyChangedListener
                .OnItemUpdated
                ?.Where(w => w.Id == item.Id && w.ListId == item.ListId)
                .SafeSubscribe(RefreshItemInfo, ErrorCatcher);
        }

        public static CustomTabStepViewModel Create(IListService listsManager,
            IItemService itemManager,
            IPropertyChangedListener propertyChangedListener,
            IEventAggregator eventAggregator,
            IAnalytics analytics,
            Prism.Ioc.IContainerProvider containerProvider,
            IJobManager jobManager,
            Prism.Navigation.INavigationService navigationService,
            IDialogService dialogService,
            IFeatureChecker featureChecker,
            IFennofenScheduler fennofenScheduler,
            Item item, 
            TabModel tab,
            ErrorCatcher errorCatcher)
        {
            // The step is constructed without item or tab; Init must follow before the step is
            // used.
            var step = new CustomTabStepViewModel(listsManager,
                itemManager,
                propertyChangedListener, 
                eventAggregator, 
                analytics, 
                jobManager, 
                navigationService, 
                dialogService,
                featureChecker,
                fennofenScheduler,
                errorCatcher);

            step.Init(item, tab);

            return step;
        }

        public static bool IsCustomTab(TabModel tab)
        {
            // True only for job tabs shown as Custom that the overview step does not claim, so one
            // tab is never handled by both step types.
            return tab.TabType == Dto.TabType.Job
                && tab.DisplayType == TabDisplayType.Custom
                && !OverviewStepViewModel.IsOverviewStep(tab);
        }

        public override void RefreshItemInfo(Item item)
        {
            // The base refresh runs first; then the panel and buttons are rebuilt from the updated
            // item.
            base.RefreshItemInfo(item);
            ErrorCatcher.Wrap(() =>
            { // refresh action buttons of the custom tab for each refresh item info event 
                // Only panel view models implementing IRefreshable are refreshed; others keep
                // their state.
                if (ViewModel is IRefreshable refreshable)
                    refreshable.Refresh();

                ActionButtons = ExtractVisibleActionButtons(item, Tab).ToObservableCollection(); 
            });
        }
        public override void Destroy()
        {
            // The subscription is disposed first so no update reaches the panel while it is being
            // destroyed.
            _itemUpdated?.Dispose();
            ((ExtendedBindableBase)ViewModel)?.Destroy();
            base.Destroy();
        }
    }
}

/*
 * Builds and drives the item-details step that shows an item's child list for one tab. Create
 * constructs the step and awaits Init through the error catcher. Init stores the tab and item,
 * builds the navigation request, loads the child count shown on the step and creates the inner
 * ChildListViewModel. Lifecycle calls and item updates are then forwarded to that inner view
 * model, and the count is reloaded whenever the item info is refreshed.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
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
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    public class ChildStepViewModel : StepItemViewModel
    {
        private readonly IFennofenScheduler _fennofenScheduler;
        /// <summary>
        /// Page size handed unchanged to the inner ChildListViewModel that Init creates.
        /// </summary>
        private readonly int _numberOfItemsPerPage;

        /// <summary>
        /// Set only by Init; Title and the count lookup both read it, so they need Init to have run
        /// first.
        /// </summary>
        private TabModel Tab { get; set; }

        public override string Title => Tab.TabName;

        public override string NextButtonCaption => LocalizationResources.AppResources.Next;

        public override bool CanBack => true;
        

        public override Type ViewType => typeof(ChildListView);

        public ChildStepViewModel(INavigationService navigationService, IItemService itemService, IAnalytics analytics, INetworkStateService networkStateService, IDialogService dialogService, IEventAggregator eventAggregator, IFeatureChecker featureChecker, IFennofenScheduler fennofenScheduler, IJobManager jobManager, ErrorCatcher errorCatcher, int numberOfItemsPerPage)
            : base(itemService, analytics, jobManager, navigationService, dialogService, errorCatcher, eventAggregator, featureChecker, networkStateService, null)
        {
            _fennofenScheduler = fennofenScheduler;
            _numberOfItemsPerPage = numberOfItemsPerPage;
        }

        /// <summary>
        /// Factory that runs the asynchronous Init, which a constructor cannot await; the step is
        /// returned after the wrapped Init call finishes.
        /// </summary>
        public static async Task<ChildStepViewModel> Create(INavigationService navigationService, IItemService itemManager, IAnalytics analytics, INetworkStateService networkStateService, IDialogService dialogService, IEventAggregator eventAggregator, IListService listService, IFeatureChecker featureChecker, IFennofenScheduler fennofenScheduler, IJobManager jobManager, ErrorCatcher errorCatcher, Item item, TabModel tab, ListDTO list, int numberOfItemsPerPage)
        {
            var step = new ChildStepViewModel(navigationService, itemManager, analytics, networkStateService, dialogService, eventAggregator, featureChecker, fennofenScheduler, jobManager, errorCatcher, numberOfItemsPerPage);

            await errorCatcher.WrapAsync(async () =>
            {
                await step.Init(item, tab, list, listService);
            });

            return step;
        }

        private async Task Init(Item item, TabModel tab, ListDTO list, IListService listService)
        {
            // Tab and Item must be assigned before GetItemCountString, which reads Item.Id and
            // Tab.ListId.
            Tab = tab;
            Item = item;
            // UpdateItem later casts Parameter back to this type to swap in a new parent item.
            Parameter = new UI.Pages.ItemDetails.Utils.TableNavigationRequest
            {
                ParentItem = item,
                TabModel = tab,
                List = list,
            };
            ItemCount = await GetItemCountString();

            // Created last; this is the ChildListViewModel that UpdateItem casts ViewModel to.
            ViewModel = new ChildListViewModel(ItemService, Analytics, NetworkStateService, DialogService, listService, FeatureChecker,_fennofenScheduler, JobManager, ErrorCatcher, _numberOfItemsPerPage);
        }

        /// <summary>
        /// Forwards the page lifecycle to the inner view model; the null-conditional skips it when
        /// that view model is not an ExtendedBindableBase.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            (ViewModel as ExtendedBindableBase)?.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            (ViewModel as ExtendedBindableBase)?.OnDisappearing();
        }

        /// <summary>
        /// Keeps the navigation request and the inner list pointing at the same parent item; both
        /// casts rely on the types Init assigned.
        /// </summary>
        public void UpdateItem(Item item)
        {
            ((UI.Pages.ItemDetails.Utils.TableNavigationRequest) Parameter).ParentItem = item;
            ((ChildListViewModel)ViewModel).ParentItem = item;
        }

        /// <summary>
        /// Async void, so callers cannot await the count reload that follows the base refresh.
        /// </summary>
        public override async void RefreshItemInfo(Item item)
        {
            base.RefreshItemInfo(item);

            ItemCount = await GetItemCountString();
        }

        public static bool IsChildTab(TabModel tab)
        {
            // Both conditions must hold, so a child-type tab with any display type other than
            // Default is not handled by this step.
            return tab.TabType == TabType.Child && tab.DisplayType == TabDisplayType.Default;
        }

        /// <summary>
        /// Returns the tab's child count as text, for example NumberOfChildItems 12 gives "12";
        /// when the wrapped lookup yields null the result is an empty string.
        /// </summary>
        private async Task<string> GetItemCountString()
        {
            var tabInfo = await ErrorCatcher.WrapAsync(async () =>
            {
                return await ItemService.GetTabInfo(Item.Id, Tab.ListId);
            });

            return tabInfo?.NumberOfChildItems.ToString() ?? string.Empty;
        }

        public override bool CanRefresh(object data, bool forceReload = false)
        {
            // Only a create-child popup whose ItemTitle equals this tab's name triggers a refresh;
            // forceReload is ignored.
            return data is CreateChildItemPopupViewModel model && model.ItemTitle.Equals(Title);
        }
    }
}

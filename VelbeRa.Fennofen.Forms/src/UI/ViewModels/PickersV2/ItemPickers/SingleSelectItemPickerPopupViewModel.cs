/*
 * Handles a picker popup where only one record can be chosen. A tap resets every earlier choice,
 * marks or unmarks the tapped record and closes the popup at once. Closing writes the remaining
 * choice into PickerProperty, when there is one, and hands it back as the result, or hands back
 * null when the picker was loaded for offline. Each search or filter change goes back to page one
 * and needs a reachable server. It then rebuilds Model from the PickerService answer while keeping
 * the current filter, and refreshes the items and their marks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers
{
    /// <summary>
    /// Picks one record of a linked list. Tapping a record chooses it and closes the popup; the
    /// chosen record is written into the field (when the popup was opened for a field) and returned.
    /// </summary>
    public class SingleSelectItemPickerPopupViewModel : BaseItemPickerPopupViewModel<SingleSelectProperty>
    {
        public SingleSelectItemPickerPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            IPickerService pickerService, IEventAggregator eventAggregator, IItemService itemService, INetworkStateService networkStateService,
            IMessagingCenter messagingCenter, IFeatureChecker featureChecker, IFennofenScheduler fennofenScheduler, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, pickerService, eventAggregator, itemService, networkStateService,
                messagingCenter, featureChecker, errorCatcher, fennofenScheduler)
        {
        }

        protected override async Task ClosePopup()
        {
            // Offline-loaded pickers never touch the field: PickerProperty keeps its value and the
            // result is null.
            if (IsLoadedForOffline)
            {
                await SetPopupResult<IPickerValue>(null);
                return;
            }

            // After PickerItemTapped the list holds at most one record; when the tap unmarked it
            // the list is empty, selected is null and UpdateValue gets three nulls.
            var selected = SelectedPickerItems.FirstOrDefault();
            PickerProperty?.UpdateValue(selected?.Value, selected?.ValueId, selected?.ExternalValueId);
            await SetPopupResult(selected);
        }

        protected override async Task PickerItemTapped(IPickerValue tappedItem)
        {
            // A required field keeps its choice: tapping the chosen record again changes nothing.
            if (IsLoadedForOffline || tappedItem == null || (tappedItem.IsSelected && (PickerProperty?.IsRequired ?? false)))
            {
                return;
            }

            // Read before the reset below, because that reset clears IsSelected on the tapped
            // record too when it was the chosen one. Example: tapping the chosen record of an
            // optional field gives select false, so the field is left with no choice.
            var select = !tappedItem.IsSelected;
            SelectedPickerItems.ForEach(x => x.IsSelected = false);
            SelectedPickerItems.Clear();
            tappedItem.IsSelected = select;
            if (select)
            {
                SelectedPickerItems.Add(tappedItem);
            }

            // Runs before ClosePopup, which reads the first entry of SelectedPickerItems and
            // closes the popup.
            UpdateItemSelections();
            await ClosePopup();
        }

        protected override Task SearchItemsOnAllVisibleFields()
        {
            // A new search always starts again from the first page of results.
            Model.Filter.CurrentPage = 1;
            return SearchItemsWithFilter();
        }

        protected override Task SetFilter(IEnumerable<IProperty> filterProperties)
        {
            UpdateFilterModelCriteria(filterProperties);
            Model.Filter.CurrentPage = 1;
            return SearchItemsWithFilter();
        }

        private async Task SearchItemsWithFilter()
        {
            // Without a reachable server no request is made: an error shows and the current items
            // stay.
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await ErrorCatcher.ShowError(AppResources.CannotConnectToTheServer);
                return;
            }

            AddLoadingItemPlaceholders();

            // Starts as an empty model, so if the call inside WrapAsync does not assign it, the
            // items are rebuilt from this empty model.
            var pickerModelDto = new PickerModel();
            await WrapAsync(async () =>
            {
                // Every argument except SearchText and Model.Filter comes from PickerProperty, and
                // each is null when the popup was opened without a field.
                pickerModelDto = await PickerService.SearchPickerItems(PickerProperty?.PickerId, PickerProperty?.ItemId, SearchText, null,
                    Model.Filter, PickerProperty?.ParentItemServerId, PickerProperty?.ItemProperties, PickerProperty?.ListId);
            });

            // FromDto builds a whole new Model, so the filter in use (its page and criteria) is
            // saved here and put back afterwards; the next search then keeps the user's filter.
            var filterModel = Model.Filter;
            Model = PickerModelCore.FromDto(pickerModelDto);
            Model.Filter = filterModel;

            InitializeAllFilteredPickerItems();
            UpdateItemSelections();
            BuildForceTableModels(AllFilteredPickerItems, true);
        }
    }
}

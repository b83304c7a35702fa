/*
 * Runs a multi-select picker popup that switches between two views: all picker items, shown as a
 * tree and searched on the server, and only the selected items, shown flat and filtered locally.
 * Each view keeps its own search text and filter model, and SwitchView decides which of them
 * SearchText and Model.Filter refer to. Taps change the selection in the shown list and, in the
 * selected view, in the matching entry of the all-items tree. ClosePopup writes the selected ids
 * back to the property. If initialization fails while offline, a read-only list is built from the
 * property's comma-separated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers
{
    public class MultiSelectItemPickerPopupViewModel : BaseItemPickerPopupViewModel<MultiSelectProperty>
    {
        /// <summary>
        /// Filter captured at the end of initialization; searches compare against it to decide
        /// whether criteria are set, and SetFilter restores a copy of it when the filter is
        /// cleared.
        /// </summary>
        private FilterModel _defaultFilterModel;
        private FilterModel _allPickerItemsFilterModel;
        private FilterModel _selectedPickerItemsFilterModel;
        /// <summary>
        /// Result slot filled by SearchThroughItems; PickerItemTapped reads it and then resets it
        /// to null before the next tap.
        /// </summary>
        private IPickerValue _matchedItem;
        /// <summary>
        /// Starts true, so the popup opens on the all-items view; LoadPickerOffline's SwitchView
        /// call flips it to the selected view.
        /// </summary>
        private bool _allPickerItemsShown = true;
        /// <summary>
        /// Ids captured after initialization; ClosePopup compares them with the final selection to
        /// decide whether the property changed.
        /// </summary>
        private List<int> _oldSelectedValueIds = new List<int>();
        private List<string> _oldSelectedExternalIds = new List<string>();
        private string _allPickerItemsSearchText = string.Empty;
        private string _selectedPickerItemsSearchText = string.Empty;
        private string _viewName = AppResources.All;
        private bool _switchViewIconIsVisible;
        /// <summary>
        /// Entries shown in the selected view; after initialization they are kept in step with
        /// SelectedPickerItems by AddOrRemoveValueInSelectedPickerItems.
        /// </summary>
        private List<IPickerValue> SelectedFilteredPickerItems = new List<IPickerValue>();

        public string ViewName
        {
            get => _viewName;
            set => SetProperty(ref _viewName, value);
        }

        public bool SwitchViewIconIsVisible
        {
            get => _switchViewIconIsVisible;
            set => SetProperty(ref _switchViewIconIsVisible, value);
        }

        /// <summary>
        /// Reads and writes the backing field of whichever view is active, so each view remembers
        /// its own search text across switches.
        /// </summary>
        public override string SearchText
        {
            get => _allPickerItemsShown ? _allPickerItemsSearchText : _selectedPickerItemsSearchText;
            set
            {
                if (_allPickerItemsShown)
                {
                    SetProperty(ref _allPickerItemsSearchText, value);
                }
                else
                {
                    SetProperty(ref _selectedPickerItemsSearchText, value);
                }
            }
        }

        /// <summary>
        /// Only the all-items view is built as a hierarchy; the selected view is flat.
        /// </summary>
        public bool HasHierarchy => _allPickerItemsShown;

        public string SwitchViewIcon => _allPickerItemsShown ? VelberaFontGlyphs.AllItemsViewIcon : VelberaFontGlyphs.SelectedItemsViewIcon;

        public ICommand SwitchViewCommand { get; }

        public MultiSelectItemPickerPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics, IPickerService pickerService, IEventAggregator eventAggregator, IItemService itemService, INetworkStateService networkStateService, IMessagingCenter messagingCenter, IFeatureChecker featureChecker, IFennofenScheduler fennofenScheduler, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, pickerService, eventAggregator, itemService, networkStateService, messagingCenter, featureChecker, errorCatcher, fennofenScheduler)
        {
            SwitchViewCommand = new MvvmCommand(SwitchView);
        }

        /// <summary>
        /// If initialization throws while offline, the offline list is loaded; otherwise only
        /// Fennofen exception messages reach the user and any other exception shows the generic
        /// unknown-error text.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            // On reverse navigation, nothing to update here as we are closing popup
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;

            try
            {
                await InternalInitializeAsync(parameters);
            }
            catch (Exception exc)
            {
                if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
                {
                    LoadPickerOffline();
                }
                else
                {
                    var errorMessage = exc is FennofenException || exc is FennofenApiException ? exc.Message : AppResources.Unknown_error;
                    Analytics.Exception(exc, methodName: nameof(InitializeAsync));
                    MessagingCenter.Send(this, "error", errorMessage);
                    await ErrorCatcher.ShowError(errorMessage);
                }
            }
        }

        private async Task InternalInitializeAsync(INavigationParameters parameters)
        {
            await base.InitializeAsync(parameters);

            // Captured after base initialization so the baseline reflects the selection the popup
            // opened with.
            _oldSelectedValueIds = SelectedPickerItems.Select(x => x.ValueId).ToList();
            if (PickerProperty.IsExternal)
            {
                _oldSelectedExternalIds = SelectedPickerItems.Select(x => x.ExternalValueId).ToList();
            }

            // Each view gets its own FilterModel built from the current filter, so the views start
            // from the same criteria but are assigned separately afterwards.
            _allPickerItemsFilterModel = new FilterModel(Model.Filter);
            _selectedPickerItemsFilterModel = new FilterModel(Model.Filter);

            // UpdateSelectionIconColors reads the first entry of SelectedFilteredPickerItems when
            // exactly one item is selected, so that list has to be filled first.
            UpdateSelectedFilteredPickerItems(); // It should be called before UpdateSelectionIconColors()
            UpdateSelectionIconColors();
            _defaultFilterModel = new FilterModel(Model.Filter);
            // With nothing selected there is no selected view to switch to, so the icon stays
            // hidden.
            SwitchViewIconIsVisible = SelectedPickerItems.Count > 0;
        }

        /// <summary>
        /// Read-only fallback: IsLoadedForOffline makes taps do nothing and ClosePopup return a
        /// null result.
        /// </summary>
        private void LoadPickerOffline()
        {
            IsLoadedForOffline = true;
            var selectedValue = PickerProperty.Value.AsString();
            if (selectedValue.IsNullOrEmpty())
            {
                ForceTableModels = new System.Collections.ObjectModel.ObservableCollection<IForceTableModel>();
                EmptyStateLabelText = AppResources.NothingIsSelected;
            }
            else
            {
                // A value such as "Red, Blue" yields the entries "Red" and "Blue", each turned
                // into an offline list item.
                var values = selectedValue.Split(',').Select(x => x.Trim()).ToArray();
                foreach (var value in values)
                {
                    var item = CreateOfflineItem(value);
                    var listItem = CreateOfflineListItemViewModel(item);
                    SelectedFilteredPickerItems.Add(listItem);
                }
            }

            // Flips from the all-items view to the selected view; offline, that builds the table
            // from SelectedFilteredPickerItems. Hiding the icon keeps the user from switching
            // back.
            SwitchView();
            SwitchViewIconIsVisible = false;
        }

        /// <summary>
        /// Search handling is disposed first and set up again only after the text, filter and icon
        /// notifications, so it resumes once the other view's state is in place.
        /// </summary>
        private void SwitchView()
        {
            _allPickerItemsShown = !_allPickerItemsShown;

            DisposeSearchEvent();

            RaisePropertyChanged(nameof(HasHierarchy));
            RaisePropertyChanged(nameof(SearchText));
            RaisePropertyChanged(nameof(SwitchViewIcon));

            ViewName = _allPickerItemsShown ? AppResources.All : AppResources.Selected;

            // Model can be null here when initialization failed, as on the offline path.
            if (Model != null)
            {
                Model.Filter = _allPickerItemsShown ? _allPickerItemsFilterModel : _selectedPickerItemsFilterModel;
            }

            RaisePropertyChanged(nameof(FilterIsSet));
            InitializeSearchEvent();

            if (_allPickerItemsShown)
            {
                BuildForceTableModels(AllFilteredPickerItems, HasHierarchy);
            }
            else
            {
                // Online, the selected view is re-filtered through SearchItemsWithFilter with its
                // own text and filter; offline, the current list is shown as is.
                if (NetworkStateService.IsNetworkConnectedAndServerReachable())
                {
                    SearchItemsWithFilter();
                }
                else
                {
                    BuildForceTableModels(SelectedFilteredPickerItems, HasHierarchy);
                }
            }
        }

        protected override async Task ClosePopup()
        {
            if (IsLoadedForOffline)
            {
                // An offline popup never edits the property, so no selection is returned.
                await SetPopupResult<MultiSelectProperty>(null);
                return;
            }

            PickerProperty.SelectedValueIds = SelectedPickerItems.Select(x => x.ValueId).ToList();
            // External ids that are null or empty are left out, so this list can be shorter than
            // SelectedValueIds.
            PickerProperty.SelectedExternalIds = SelectedPickerItems.Where(x => !string.IsNullOrEmpty(x.ExternalValueId)).Select(x => x.ExternalValueId).ToList();
            // An external property is always treated as changed; otherwise the property is
            // notified and its typed value rebuilt only when either id list differs from the
            // captured baseline.
            if (PickerProperty.IsExternal
                || !_oldSelectedValueIds.IsEqualTo(PickerProperty.SelectedValueIds)
                || !_oldSelectedExternalIds.IsEqualTo(PickerProperty.SelectedExternalIds))
            {
                PickerProperty.OnValueChanged();
                PickerProperty.MakeTypedValue(SelectedPickerItems.Cast<ListItemViewModel>().ToList());
            }

            await SetPopupResult(SelectedPickerItems);
        }

        protected override Task PickerItemTapped(IPickerValue tappedItem)
        {
            // With a required property and one selected item, tapping that item returns without
            // change, so the last selection cannot be removed. Offline, every tap is ignored.
            if (IsLoadedForOffline || (tappedItem.IsSelected && PickerProperty.IsRequired && SelectedItemsCount == 1))
            {
                return Task.CompletedTask;
            }

            tappedItem.IsSelected = !tappedItem.IsSelected;
            // Entries in the selected view are separate objects from the tree entries, so the tree
            // is searched by id and the match is given the same selection state.
            if (!_allPickerItemsShown)
            {
                SearchThroughItems(AllFilteredPickerItems, tappedItem);
                if (_matchedItem != null)
                {
                    _matchedItem.IsSelected = tappedItem.IsSelected;
                }
                _matchedItem = null;
            }

            AddOrRemoveValueInSelectedPickerItems(tappedItem);
            UpdateSelectionIconColors();

            if (!_allPickerItemsShown)
            {
                // Tapping a row in the selected view unselects it, so its row is taken out of the
                // table.
                ForceTableModels.Remove(tappedItem);
                UpdateForceTableUI();
            }

            PickerTitleSuperscriptText = GetSmartValuesCount();

            return Task.CompletedTask;
        }

        /// <summary>
        /// A new text search restarts paging at the first page.
        /// </summary>
        protected override Task SearchItemsOnAllVisibleFields()
        {
            Model.Filter.CurrentPage = 1;
            return SearchItemsWithFilter();
        }

        protected override Task SetFilter(IEnumerable<IProperty> filterProperties)
        {
            UpdateFilterModelCriteria(filterProperties);
            // With criteria, paging restarts at page 1; with none, the whole filter is replaced by
            // a copy of the default.
            if (filterProperties.Count() > 0)
            {
                Model.Filter.CurrentPage = 1;
            }
            else
            {
                Model.Filter = new FilterModel(_defaultFilterModel);
            }

            return SearchItemsWithFilter();
        }

        private void UpdateSelectedFilteredPickerItems()
        {
            SelectedFilteredPickerItems.Clear();
            SelectedPickerItems.ForEach(x => SelectedFilteredPickerItems.Add(x));
        }

        /// <summary>
        /// Only required properties change icon colors. With one item selected, its icon is set to
        /// black in both lists, marking the item the tap guard will not unselect; with more than
        /// one, black icons are reset to the ActionColor resource. With none selected, colors are
        /// left as they are.
        /// </summary>
        private void UpdateSelectionIconColors()
        {
            if (!PickerProperty.IsRequired)
            {
                return;
            }

            if (SelectedItemsCount == 1)
            {
                // Finds the first selected entry among the top-level entries only.
                var unSelectedItem = AllFilteredPickerItems.FirstOrDefault(x => x.IsSelected);
                if (unSelectedItem != null)
                {
                    unSelectedItem.SelectionIconColor = Color.Black;
                }
                var selectedItem = SelectedFilteredPickerItems.FirstOrDefault();
                if (selectedItem != null)
                {
                    selectedItem.SelectionIconColor = Color.Black;
                }

            }
            else if (SelectedItemsCount > 1)
            {
                var actionColor = (Color)Application.Current.Resources["ActionColor"];
                AllFilteredPickerItems
                    .Where(x => x.SelectionIconColor == Color.Black)
                    .ForEach(x => x.SelectionIconColor = actionColor);

                SelectedFilteredPickerItems
                    .Where(x => x.SelectionIconColor == Color.Black)
                    .ForEach(x => x.SelectionIconColor = actionColor);
            }
        }

        /// <summary>
        /// Selecting appends to both lists. Unselecting removes the entry with the same external id
        /// (external property) or value id, because the selected-view entry can be a different
        /// object from the tapped one.
        /// </summary>
        private void AddOrRemoveValueInSelectedPickerItems(IPickerValue tappedItem)
        {

            if (tappedItem.IsSelected)
            {
                SelectedFilteredPickerItems.Add(tappedItem);
                SelectedPickerItems.Add(tappedItem);
            }
            else
            {
                IPickerValue itemToRemove = null;
                if (PickerProperty.IsExternal)
                {
                    itemToRemove = SelectedFilteredPickerItems.FirstOrDefault(x => x.ExternalValueId == tappedItem.ExternalValueId);
                }
                else
                {
                    itemToRemove = SelectedFilteredPickerItems.FirstOrDefault(x => x.ValueId == tappedItem.ValueId);
                }

                if (itemToRemove != null)
                {
                    SelectedFilteredPickerItems.Remove(itemToRemove);
                }

                SelectedPickerItems.Remove(tappedItem);
            }

            // Replaces the list with a fresh copy, so any holder of the previous reference keeps
            // the old contents.
            SelectedFilteredPickerItems = new List<IPickerValue>(SelectedFilteredPickerItems);
            SwitchViewIconIsVisible = SelectedPickerItems.Count > 0;

            if (SwitchViewIconIsVisible)
            {
                UpdateEmptyStateLabelText();
            }

            // When the last item is unselected in the selected view, the popup switches back to
            // all items, since the selected view would be empty.
            if (!SwitchViewIconIsVisible && !_allPickerItemsShown)
            {
                SwitchView();
            }
        }

        private void InitializeSelectedFilteredPickerItems()
        {
            SelectedFilteredPickerItems.Clear();

            if (Model.ItemValues == null)
            {
                return;
            }

            // Each item value becomes a list entry created as selected, because this list holds
            // only selected items.
            Model.ItemValues?.ForEach(x => SelectedFilteredPickerItems.Add(CreateListItemViewModel(x, true)));
        }

        private void SearchThroughItems(List<IPickerValue> items, IPickerValue tappedItem)
        {
            // Searches the tree in parallel, level by level, recursing into each entry's children.
            // The first match found is stored in the shared _matchedItem, and once it is set,
            // further descent stops.
            Parallel.ForEach(items, item =>
            {
                var matchedByTag = PickerProperty.IsExternal && item.ExternalValueId.Equals(tappedItem.ExternalValueId);
                // A tapped item with a ValueId of 0 or less is never matched by ValueId, so its
                // copy in the all-items tree keeps its old selection state.
                var matchesByValueId = !PickerProperty.IsExternal && tappedItem.ValueId > 0 && item.ValueId.Equals(tappedItem.ValueId);
                if (matchedByTag || matchesByValueId)
                {
                    _matchedItem = item;
                }
                if (_matchedItem != null)
                {
                    return;
                }
                // Assumes every entry in the tree is a ListItemViewModel.
                SearchThroughItems(((ListItemViewModel)item).ChildItems.Cast<IPickerValue>().ToList(), tappedItem);
            });
        }

        private async Task SearchItemsWithFilter()
        {
            // Both views need the server to be reachable here; without it, an error is shown and
            // the table is left unchanged.
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await ErrorCatcher.ShowError(AppResources.CannotConnectToTheServer);
                return;
            }
            AddLoadingItemPlaceholders();

            if (_allPickerItemsShown)
            {
                _allPickerItemsSearchText = SearchText;

                // True when the current filter differs from the default one. The flag is written
                // only when there is search text or such a difference; with empty text and a
                // default filter, the earlier value stays.
                var hasFilteringCriteria = !Model.Filter.HasMatchingCriteria(_defaultFilterModel);
                if (SearchText != string.Empty || hasFilteringCriteria)
                {
                    Model.Filter.HasFilteringCriteria = hasFilteringCriteria;
                }

                var pickerModelDto = new PickerModel();
                await WrapAsync(async () =>
                {
                    pickerModelDto = await PickerService.SearchPickerItems(PickerProperty.PickerId, PickerProperty.ItemId, SearchText, null, Model.Filter, PickerProperty.ParentItemServerId, PickerProperty.ItemProperties, PickerProperty.ListId);
                });

                // FromDto creates a new Model, so the active filter is saved and put back to keep
                // the user's criteria and page.
                var filterModel = Model.Filter;
                Model = PickerModelCore.FromDto(pickerModelDto);
                Model.Filter = filterModel;

                // Stores the resulting filter as the all-items view's filter, so switching views
                // restores it.
                _allPickerItemsFilterModel = Model.Filter;

                InitializeAllFilteredPickerItems();
                UpdateItemSelections();
            }
            else
            {
                _selectedPickerItemsSearchText = SearchText;

                // The selected view filters the items behind the current selection on the device
                // instead of asking the server.
                var itemValues = SelectedPickerItems.Cast<ListItemViewModel>().Select(x => x.Item).ToList();
                Model.ItemValues = await ItemService.SearchAndFilterItemsLocally(itemValues, SearchText, Model.Filter, PickerProperty.IsExternal);
                // Unlike the all-items branch, the flag is always set here, so clearing the search
                // text also clears it when the filter matches the default.
                Model.Filter.HasFilteringCriteria = !Model.Filter.HasMatchingCriteria(_defaultFilterModel);
                _selectedPickerItemsFilterModel = Model.Filter;

                InitializeSelectedFilteredPickerItems();
            }

            // Rebuilds the table from whichever list the active view uses, then recolors icons for
            // the required-property rule.
            BuildForceTableModels(_allPickerItemsShown ? AllFilteredPickerItems : SelectedFilteredPickerItems, HasHierarchy);
            UpdateSelectionIconColors();
        }
    }
}

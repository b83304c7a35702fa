/*
 * Drives a picker popup that loads selectable values, groups them and tracks their selection state
 * for a table view. On construction the table shows loading placeholders. `InitializeAsync` then
 * loads or receives a `PickerModelCore` and sorts its values into groups in `AllPickerGroups`. It
 * marks the values that are already selected and copies the groups into `AllFilteredPickerGroups`,
 * from which the visible rows are built. After `OnAppearing`, edits to `SearchText` are throttled
 * and routed to the subclass's `FilterValuesInternal`. Subclasses supply the tap, close and filter
 * handlers, and they use `UpdateGroupSelection` and `UpdateForceTableUI` to keep group checkmarks
 * and list height in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Forms;
using LocalizationResources;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Controls.Mvvm.Commands;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers
{
    public abstract class BaseValuePickerPopupViewModel<TPickerProperty> : BasePopupViewModel
        where TPickerProperty : BasePickerProperty
    {
        /// <summary>
        /// Throttle window for search: filtering runs only once `SearchText` has stopped changing
        /// for 0.9 s, so typing "abc" quickly triggers one filter pass.
        /// </summary>
        protected static readonly TimeSpan ORIGINAL_SEARCH_DELAY = TimeSpan.FromSeconds(0.9);
        /// <summary>
        /// Holds the search subscription created in `InitializeSearchEvent`, so that
        /// `DisposeSearchEvent` can end it.
        /// </summary>
        protected IDisposable Disposable;

        private readonly IPickerService _pickerService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly INavigationService _navigationService;

        private PickerModelCore _model;
        public PickerModelCore Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        private TPickerProperty _pickerProperty;
        public TPickerProperty PickerProperty
        {
            get { return _pickerProperty; }
            set { SetProperty(ref _pickerProperty, value); }
        }

        /// <summary>
        /// Full grouped value set; selection state and counts are always read from here, never from
        /// the filtered copy.
        /// </summary>
        protected List<ForceTableGroupModel<IPickerValue>> AllPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();
        /// <summary>
        /// Copy of the groups that the visible rows are built from, so filtering can change it
        /// without losing values held in `AllPickerGroups`.
        /// </summary>
        protected List<ForceTableGroupModel<IPickerValue>> AllFilteredPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();

        private string _searchText = string.Empty;
        public virtual string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        private string _emptyStateLabelText = AppResources.NothingToSelectFrom;
        public string EmptyStateLabelText
        {
            get { return _emptyStateLabelText; }
            set { SetProperty(ref _emptyStateLabelText, value); }
        }

        public List<IPickerValue> SelectedPickerValues
        {
            // Recomputed on every read by flattening all groups, so it reflects selection changes
            // without extra bookkeeping.
            get { return AllPickerGroups.SelectMany(x => x.GroupItems).Cast<IPickerValue>().Where(x => x.IsSelected).ToList(); }
        }

        private ObservableCollection<IForceTableModel> _forceTableModels = new ObservableCollection<IForceTableModel>();
        public ObservableCollection<IForceTableModel> ForceTableModels
        {
            get { return _forceTableModels; }
            set { SetProperty(ref _forceTableModels, value); }
        }

        private double _listHeight;
        public double ListHeight
        {
            get { return _listHeight; }
            set { SetProperty(ref _listHeight, value); }
        }

        private string _pickerTitleSuperscriptText;
        public string PickerTitleSuperscriptText
        {
            get { return _pickerTitleSuperscriptText; }
            set { SetProperty(ref _pickerTitleSuperscriptText, value); }
        }

        private bool _isForceTableModelsEmpty;
        public bool IsForceTableModelsEmpty
        {
            get { return _isForceTableModelsEmpty; }
            set { SetProperty(ref _isForceTableModelsEmpty, value); }
        }

        public string PickerTitle => (PickerProperty as Property<string>)?.Label;

        /// <summary>
        /// Counts items across every group, including those hidden by a search filter.
        /// </summary>
        public int TotalValuesCount => AllPickerGroups?.SelectMany(x => x.GroupItems)?.Count() ?? 0;
        public int SelectedValuesCount => SelectedPickerValues?.Count ?? 0;

        public ICommand ClosePopupCommand { get; }
        public ICommand GroupLabelTappedCommand { get; }
        public ICommand PickerValueTappedCommand { get; }
        public ICommand GroupExpansionIconTappedCommand { get; }
        public ICommand GroupSelectionIconTappedCommand { get; }

        /// <summary>
        /// Invoked by `InitializeAsync` after the 750 ms delay and before the placeholder rows are
        /// replaced with real rows; nothing runs if it is left unset.
        /// </summary>
        public Action DestroyLoadingItems;

        public BaseValuePickerPopupViewModel(INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IPickerService pickerService,
            IEventAggregator eventAggregator,
            ErrorCatcher errorCatcher,
            IFennofenScheduler fennofenScheduler,
            IItemService itemService = null,
            IUpdateService updateService = null,
            INetworkStateService networkStateService = null) : base(navigationService, dialogService, analytics, errorCatcher, itemService, updateService, networkStateService)
        {
            _pickerService = pickerService;
            _eventAggregator = eventAggregator;
            _fennofenScheduler = fennofenScheduler;
            _navigationService = navigationService;

            ClosePopupCommand = new AsyncMvvmCommand(ClosePopup);
            GroupLabelTappedCommand = new MvvmCommand<ForceTableGroupModel<IPickerValue>>(GroupLabelTapped);
            PickerValueTappedCommand = new AsyncMvvmCommand<IPickerValue>(PickerValueTapped);
            GroupExpansionIconTappedCommand = new MvvmCommand<ForceTableGroupModel<IPickerValue>>(GroupExpansionIconTapped);
            GroupSelectionIconTappedCommand = new MvvmCommand<ForceTableGroupModel<IPickerValue>>(GroupSelectionIconTapped);
            // Placeholders are in place before any data arrives, so the list shows loading rows
            // while `InitializeAsync` is still awaiting the model.
            AddLoadingItemPlaceholders();
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            var data = parameters.GetData();

            // With no navigation data the popup keeps its loading placeholders and builds no value
            // rows.
            if (data == null)
            {
                return;
            }

            if (data is TPickerProperty pickerProperty)
            {
                PickerProperty = pickerProperty;

                // Property ids equal to these two strings, in any letter case, get `IsExternal`
                // set before the model is loaded.
                if (PickerProperty.PropertyId.Equals("sf7", StringComparison.OrdinalIgnoreCase) ||
                    PickerProperty.PropertyId.Equals("sf8", StringComparison.OrdinalIgnoreCase))
                {
                    PickerProperty.IsExternal = true;
                }

                // The title is computed from `PickerProperty`, so it needs an explicit change
                // notification once `PickerProperty` is assigned.
                RaisePropertyChanged(nameof(PickerTitle));
                await InitializeModel();
            }
            else
            {
                // Any data that is not the expected property type is treated as a ready-made
                // model; `PickerProperty` then stays unset, and the type checks below see null.
                Model = (PickerModelCore)data;
            }

            // Order matters: values must be grouped before selection is applied, and both must
            // finish before the superscript count and the filtered copy are taken.
            InitializePickerValues();
            InitializeSelectedPickerValues();

            PickerTitleSuperscriptText = GetSmartValuesCount();

            ForceTableViewV2Utils.DeepCopyPickerGroupCollection(AllPickerGroups, ref AllFilteredPickerGroups);

            // Keeps the loading placeholders on screen for 750 ms after the data is ready, before
            // they are destroyed and replaced.
            await Task.Delay(750);

            DestroyLoadingItems?.Invoke();

            // The second argument is true only when more than one group exists.
            ForceTableModels = ForceTableViewV2Utils.BuildForceTableModels(AllFilteredPickerGroups, AllPickerGroups.Count > 1);
            UpdateForceTableUI();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The search subscription is created here rather than in the constructor, so it is
            // re-established each time the popup appears.
            InitializeSearchEvent();
        }

        protected void InitializeSearchEvent()
        {
            // Filtering is observed on the dispatcher, so `FilterValues` and the properties it
            // sets run on the UI thread.
            Disposable = OnChanged(nameof(SearchText))
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .Throttle(ORIGINAL_SEARCH_DELAY)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(args =>
                {
                    FilterValues();
                });
        }

        protected void DisposeSearchEvent()
        {
            Disposable?.Dispose();
        }

        protected abstract Task ClosePopup();

        protected abstract Task PickerValueTapped(IPickerValue tappedValue);

        protected abstract void GroupLabelTapped(ForceTableGroupModel<IPickerValue> group);

        protected abstract void GroupExpansionIconTapped(ForceTableGroupModel<IPickerValue> group);

        protected abstract void GroupSelectionIconTapped(ForceTableGroupModel<IPickerValue> group);

        protected abstract void FilterValuesInternal();

        private async Task InitializeModel()
        {
            // The picker service is queried only when both a picker id and an item id exist;
            // otherwise a locally stored picker is used. If neither exists, `Model` keeps its
            // current value.
            if (PickerProperty.PickerId != null && PickerProperty.ItemId.HasValue)
            {
                var pickerDto = await _pickerService.GetPickerModelAsync(PickerProperty.PickerId, PickerProperty.ItemId, entityId: null, useExternalFilteredHandling: true, PickerProperty.IsFilterCriteria, PickerProperty.ItemProperties, PickerProperty.ListId);

                Model = PickerModelCore.FromDto(pickerDto);
            }
            else if (PickerProperty.PickerStore != null)
            {
                Model = PickerModelCore.FromDto(PickerProperty.PickerStore);
            }
        }

        private void InitializePickerValues()
        {
            // Cleared first so that repeated initialization does not duplicate groups.
            AllPickerGroups.Clear();

            if (Model.Values == null)
            {
                return;
            }

            var isSingleSelect = PickerProperty is SingleSelectProperty;

            var selectedIcon = isSingleSelect
                ? VelberaFontGlyphs.SingleSelectSelectedIcon
                : VelberaFontGlyphs.MultiSelectSelectedIcon;
            var deselectedIcon = isSingleSelect
                ? VelberaFontGlyphs.SingleSelectDeselectedIcon
                : VelberaFontGlyphs.MultiSelectDeselectedIcon;
            // Selection icons are black only for required single-select pickers; every other case
            // uses the app's `ActionColor` resource.
            var iconColor = PickerProperty != null && PickerProperty.IsRequired && isSingleSelect
                ? Color.Black
                : (Color) Application.Current.Resources["ActionColor"];

            AddGroupedPickerValues(selectedIcon, deselectedIcon, iconColor);

            // Values with no group id go into a synthetic "Other" group, which is added only when
            // at least one such value exists.
            if (Model.Values.Any(x => !x.GroupId.HasValue))
            {
                AddUngroupedPickerValues(selectedIcon, deselectedIcon, iconColor);
            }

            // Groups that received no values are dropped, so no empty headers are shown. This also
            // means `UpdateGroupSelection` never sees a group whose 0 of 0 items would count as
            // fully selected.
            AllPickerGroups
                .Where(x => x.GroupItems.Count == 0).ToList()
                .ForEach(x => AllPickerGroups.Remove(x));

            // `OrderBy` is stable, so the "Other" group, added last with the highest sequence
            // number, sorts after any real group with the same number.
            AllPickerGroups = AllPickerGroups?.OrderBy(x => x.SequenceNr).ToList();
        }

        private void AddGroupedPickerValues(string selectedIcon, string deselectedIcon, Color selectionIconColor)
        {
            // Whole-group selection is enabled only for multi-select pickers.
            var groupIsSelectable = PickerProperty is MultiSelectProperty;

            Model.Groups?.ForEach(x => AllPickerGroups.Add(ForceTableViewV2Utils.CreateGroupModel(x, groupIsSelectable)));
            
            foreach (var group in AllPickerGroups)
            {
                // Values whose `GroupId` matches no group from `Model.Groups` are not placed here;
                // only values with no group id reach the "Other" group.
                Model.Values?.Where(x => x.GroupId == group.GroupId).ForEach(x =>
                {
                    x.SelectedIcon = selectedIcon;
                    x.DeselectedIcon = deselectedIcon;
                    x.SelectionIconColor = selectionIconColor;
                    group.GroupItems.Add(x);
                });

                group.GroupItems.Cast<PickerValueModelCore>().OrderBy(x => x.SequenceNr);
            }
        }

        private void AddUngroupedPickerValues(string selectedIcon, string deselectedIcon, Color selectionIconColor)
        {
            // The "Other" group takes the largest existing sequence number. For groups numbered 1,
            // 4 and 2 it gets 4, and after the sort the order is 1, 2, 4, Other.
            var othersSequenceNum = 0;

            if (AllPickerGroups.Count > 0)
            {
                othersSequenceNum = AllPickerGroups.Select(x => x.SequenceNr).Max();
            }

            var othersGroup = new ForceTableGroupModel<IPickerValue>
            {
                Label = AppResources.Other,
                SequenceNr = othersSequenceNum,
                IsSelectable = PickerProperty is MultiSelectProperty
            };

            Model.Values?.Where(x => !x.GroupId.HasValue).ForEach(x =>
            {
                x.SelectedIcon = selectedIcon;
                x.DeselectedIcon = deselectedIcon;
                x.SelectionIconColor = selectionIconColor;
                othersGroup.GroupItems.Add(x);
            });

            AllPickerGroups.Add(othersGroup);
        }

        private void InitializeSelectedPickerValues()
        {
            // A single-select property with no `ValueId` skips this block, and since it is not
            // multi-select, no value gets marked.
            if (PickerProperty is SingleSelectProperty selectedPickerProperty)
            {
                if (selectedPickerProperty.ValueId.HasValue)
                {
                    // A value is selected when its id matches a positive `ValueId`, or when its
                    // external value id appears in `SelectedExternalIds`, ignoring case.
                    AllPickerGroups.SelectMany(x => x.GroupItems).Cast<IPickerValue>()
                        .Where(f => (PickerProperty.ValueId is int valueId && valueId > 0 && f.ValueId == valueId) || PickerProperty.SelectedExternalIds.Contains(f.ExternalValueId, StringComparer.OrdinalIgnoreCase))
                        .ForEach(f => f.IsSelected = true);

                    return;
                }
            }

            if (PickerProperty is MultiSelectProperty)
            {
                // Every value's flag is overwritten, not just set to true, so stale selections
                // from the model are cleared. Note that the external-id check here compares
                // against `Value`.
                AllPickerGroups.SelectMany(x => x.GroupItems).Cast<IPickerValue>()
                    .ForEach(v => v.IsSelected = PickerProperty.SelectedValueIds.Contains(v.ValueId) || PickerProperty.SelectedExternalIds?.Contains(v.Value, StringComparer.OrdinalIgnoreCase) == true);

                // Group checkmarks are derived from their items, so they are refreshed after the
                // item flags are assigned.
                AllPickerGroups.ForEach(x => UpdateGroupSelection(x));
            }
        }

        private void FilterValues()
        {
            FilterValuesInternal();

            // The empty-state text separates a picker with no values from a search that matched
            // nothing.
            EmptyStateLabelText = string.IsNullOrEmpty(SearchText)
                ? AppResources.NothingToSelectFrom
                : AppResources.NothingFoundWithSearch;
        }

        protected void AddLoadingItemPlaceholders()
        {
            // The collection is replaced rather than cleared, so bindings receive a new instance
            // through `SetProperty`.
            ForceTableModels = new ObservableCollection<IForceTableModel>();

            var loadingPlaceholderModels = LoadingItemViewModel.Create(_eventAggregator, _navigationService, 3, 0).ToList();

            ForceTableModels = loadingPlaceholderModels.Cast<IForceTableModel>().ToObservableCollection();

            UpdateForceTableUI();
        }

        /// <summary>
        /// Produces text such as "3/12", where the total passes through the `SmartRound` extension;
        /// it returns an empty string when there are no values.
        /// </summary>
        protected string GetSmartValuesCount()
        {
            if (TotalValuesCount <= 0) return string.Empty;
            return $"{SelectedValuesCount}/{TotalValuesCount.SmartRound()}";
        }

        protected void UpdateGroupSelection(ForceTableGroupModel<IPickerValue> group)
        {
            var groupItemsTotalCount = group.GroupItems.Count();
            var groupItemsSelectedCount = group.GroupItems.Count(x => x.IsSelected);

            // A group counts as selected only when every one of its items is selected; one
            // unselected item clears the group's checkmark.
            group.IsSelected = groupItemsSelectedCount == groupItemsTotalCount;
        }

        protected void UpdateForceTableUI()
        {
            var lastForceTableModel = ForceTableModels.LastOrDefault();

            if (lastForceTableModel != null)
            {
                // Only the final row loses its bottom margin, so the summed heights below match
                // the rows as drawn.
                lastForceTableModel.BottomMargin = 0;
            }

            // The list height is the sum of the row heights: three rows of 48 give 144.
            ListHeight = ForceTableModels.Sum(x => x.HeightRequest);
            ForceTableViewV2Utils.AddColorInterpolationToList(ForceTableModels);
            IsForceTableModelsEmpty = _forceTableModels.Count == 0;
        }
    }
}

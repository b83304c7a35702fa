/*
 * Backs a popup for picking several values, with two views over the same picker groups: all
 * groups, or only the groups that hold selected values. A command switches between them, and each
 * view keeps its own search text and filtered copy. Tapping a value or a group's selection icon
 * changes IsSelected on the items in AllPickerGroups, updates SelectedPickerGroups, and edits
 * ForceTableModels in place while the selected view is shown. Initialization records the starting
 * selection, and closing compares against it before reporting a change. For required pickers, the
 * last selected value cannot be cleared.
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
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers
{
    public class MultiSelectValuePickerPopupViewModel : BaseValuePickerPopupViewModel<MultiSelectProperty>
    {
        /// <summary>
        /// Passes every service to the base class and only adds SwitchViewCommand, which runs
        /// SwitchView.
        /// </summary>
        public MultiSelectValuePickerPopupViewModel(INavigationService navigationService,
                                                    IDialogService dialogService,
                                                    IAnalytics analytics,
                                                    IPickerService pickerService,
                                                    IEventAggregator eventAggregator,
                                                    IFennofenScheduler fennofenScheduler,
                                                    ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, pickerService, eventAggregator, errorCatcher, fennofenScheduler: fennofenScheduler)
        {
            SwitchViewCommand = new MvvmCommand(SwitchView);
        }
        
        /// <summary>
        /// True means the all-groups view is active. This flag picks the search text field, the
        /// filtered collection and the icon, and it starts true to match the "All" view name.
        /// </summary>
        private bool _allPickerGroupsShown = true;
        private bool _switchViewIconIsVisible;
        /// <summary>
        /// Snapshots of the selection at open. ClosePopup compares the current ids against them to
        /// decide whether to signal a value change.
        /// </summary>
        private List<int> _oldSelectedValueIds = new List<int>();
        private List<string> _oldSelectedExternalIds = new List<string>();
        
        private string _allPickerGroupsSearchText = string.Empty;
        private string _selectedPickerGroupsSearchText = string.Empty;
        private string _viewName = AppResources.All;
        /// <summary>
        /// Deep copies of the groups that have selected items, holding only those items.
        /// SelectedFilteredPickerGroups is the same set narrowed by the selected view's search
        /// text.
        /// </summary>
        private List<ForceTableGroupModel<IPickerValue>> SelectedPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();
        private List<ForceTableGroupModel<IPickerValue>> SelectedFilteredPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();
        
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
        /// Each view has its own search text, and the setter writes to the active view's field. For
        /// example, after typing "ab" in All and switching to Selected, SearchText reads empty
        /// until All is shown again.
        /// </summary>
        public override string SearchText
        {
            get => _allPickerGroupsShown ? _allPickerGroupsSearchText : _selectedPickerGroupsSearchText;
            set
            {
                if (_allPickerGroupsShown)
                {
                    SetProperty(ref _allPickerGroupsSearchText, value);
                }
                else
                {
                    SetProperty(ref _selectedPickerGroupsSearchText, value);
                }
            }
        }
        
        public string SwitchViewIcon => _allPickerGroupsShown ? VelberaFontGlyphs.AllItemsViewIcon : VelberaFontGlyphs.SelectedItemsViewIcon;

        public ICommand SwitchViewCommand { get; }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            // If initialization throws, the popup is closed with a null result instead of staying
            // open half-built.
            await ErrorCatcher.WrapAsync(async () =>
            {
                await InternalInitializeAsync(parameters);
            }, async ex => await SetPopupResult<MultiSelectProperty>(null, true));
        }
        
        private async Task InternalInitializeAsync(INavigationParameters parameters)
        {
            await base.InitializeAsync(parameters);
            
            // Taken after the base initialization has run, so they reflect the selection the popup
            // opened with.
            _oldSelectedValueIds = SelectedPickerValues.Select(x => x.ValueId).ToList();
            _oldSelectedExternalIds = SelectedPickerValues.Select(x => x.Value).ToList();
            
            UpdateSelectedPickerGroups();
            UpdateSelectionIconColors();
            // The switch icon is offered only when at least one group has a selected value.
            SwitchViewIconIsVisible = SelectedPickerGroups.Count > 0;
        }
        
        private void SwitchView()
        {
            _allPickerGroupsShown = !_allPickerGroupsShown;
            ViewName = _allPickerGroupsShown ? AppResources.All : AppResources.Selected;
            // The search event is disposed before the SearchText notification and re-created after
            // it. This way the other view's text is raised while no search subscription is active.
            DisposeSearchEvent();

            RaisePropertyChanged(nameof(SearchText));
            RaisePropertyChanged(nameof(SwitchViewIcon));
            
            InitializeSearchEvent();

            // Returning to All reuses AllFilteredPickerGroups as last filtered. Going to Selected
            // re-runs the filter over SelectedPickerGroups with that view's stored text.
            if (_allPickerGroupsShown)
            {
                ForceTableModels = ForceTableViewV2Utils.BuildForceTableModels(AllFilteredPickerGroups, AllPickerGroups.Count > 1);
                UpdateForceTableUI();
            }
            else
            {
                FilterValuesInternal();
                
            }
        }

        protected override async Task ClosePopup()
        {
            // External properties are checked by external ids first, then every property by value
            // ids. Each check runs on its own, so when both lists differ, OnValueChanged and
            // MakeTypedValue run once per list.
            if (PickerProperty.IsExternal)
            {
                PickerProperty.SelectedExternalIds = SelectedPickerValues.Select(x => x.Value).ToList();
                if (!_oldSelectedExternalIds.IsEqualTo(PickerProperty.SelectedExternalIds))
                {
                    PickerProperty.OnValueChanged();
                    PickerProperty.MakeTypedValue(Model);
                }
            }

            PickerProperty.SelectedValueIds = SelectedPickerValues.Select(x => x.ValueId).ToList();

            if (!_oldSelectedValueIds.IsEqualTo(PickerProperty.SelectedValueIds))
            {
                PickerProperty.OnValueChanged();
                PickerProperty.MakeTypedValue(Model);
            }

            // The popup result is the current selection whether or not it changed.
            await SetPopupResult(SelectedPickerValues, true);
        }

        protected override Task PickerValueTapped(IPickerValue tappedValue)
        {
            // Don't allow deselection if its value for a mandatory picker and the only selected value.
            if (tappedValue.IsSelected && PickerProperty.IsRequired && SelectedValuesCount == 1)
            {
                return Task.CompletedTask;
            }
            
            // After the toggle, the parent group's selection state and the selected-view
            // collections are brought in line with the value.
            tappedValue.IsSelected = !tappedValue.IsSelected;

            // A null GroupId is read as 0, so such a value is matched to a group whose GroupId is
            // 0.
            var tappedValueParentGroupId = ((PickerValueModelCore) tappedValue).GroupId.GetValueOrDefault(0);

            var tappedValueParentGroup = AllPickerGroups.FirstOrDefault(x => x.GroupId == tappedValueParentGroupId);
            var filteredGroup = AllFilteredPickerGroups.FirstOrDefault(x => x.GroupId == tappedValueParentGroupId);

            // The filtered copy, when the group survives the current search, mirrors the original
            // group's recalculated IsSelected.
            UpdateGroupSelection(tappedValueParentGroup);
            
            if (filteredGroup != null)
            {
                filteredGroup.IsSelected = tappedValueParentGroup.IsSelected;
            }
            
            UpdateSelectionIconColors();
            AddOrRemoveValueInSelectedPickerGroups(tappedValue, tappedValueParentGroup);
            
            // In the selected view every visible value is selected, so a tap there deselects and
            // the row is taken out of the table directly.
            if (!_allPickerGroupsShown)
            {
                RemoveFromForceTableModels(tappedValue, tappedValueParentGroup);
            }
            
            PickerTitleSuperscriptText = GetSmartValuesCount();
            return Task.CompletedTask;
        }

        protected override void GroupLabelTapped(ForceTableGroupModel<IPickerValue> group)
        {
            // Expansion works against the filtered groups of whichever view is active.
            ForceTableViewV2Utils.HandleGroupExpansion(group, 
                _allPickerGroupsShown ? AllFilteredPickerGroups : SelectedFilteredPickerGroups,
                ForceTableModels);
            UpdateForceTableUI();
        }

        protected override void GroupExpansionIconTapped(ForceTableGroupModel<IPickerValue> group)
        {
            ForceTableViewV2Utils.HandleGroupExpansion(group, 
                _allPickerGroupsShown ? AllFilteredPickerGroups : SelectedFilteredPickerGroups,
                ForceTableModels);
            UpdateForceTableUI();
        }

        protected override void GroupSelectionIconTapped(ForceTableGroupModel<IPickerValue> group)
        {
            // The tapped group may be a filtered copy, so the original is found by id. If the
            // group is not among the all-view filtered groups, the original stands in for it.
            var originalGroup = AllPickerGroups.First(x => x.GroupId == group.GroupId);
            var filteredGroup = AllFilteredPickerGroups.FirstOrDefault(x => x.GroupId == group.GroupId) ?? originalGroup;

            // Both copies get the negation of the filtered group's state, and every item of the
            // original group follows it.
            originalGroup.IsSelected = filteredGroup.IsSelected = !filteredGroup.IsSelected;
            originalGroup.GroupItems.ForEach(x => x.IsSelected = originalGroup.IsSelected);
            // For a required picker, if this tap leaves nothing selected, the group's first item
            // is selected again. For example, if group A held the only selected values,
            // deselecting A leaves A's first item selected.
            if (PickerProperty.IsRequired && SelectedPickerValues.Count() == 0)
            {
                originalGroup.GroupItems.FirstOrDefault().IsSelected = true;
            }

            // Unlike a single value tap, this rebuilds the selected groups from scratch, since a
            // whole group's items changed at once.
            UpdateSelectedPickerGroups();
            UpdateSelectionIconColors();
            if (!_allPickerGroupsShown)
            {
                UpdateForceTableModelsForSelectedGroup(group);
            }
            PickerTitleSuperscriptText = GetSmartValuesCount();

            SwitchViewIconIsVisible = SelectedPickerGroups.Count > 0;
            if (SwitchViewIconIsVisible)
            {
                UpdateForceTableUI();
            }

            // With no selected groups left, the selected view has nothing to show, so it falls
            // back to All.
            if (!SwitchViewIconIsVisible && !_allPickerGroupsShown)
            {
                SwitchView();
            }
        }
        
        protected override void FilterValuesInternal()
        {
            // Master grouping follows the full group count in both views, so the selected view
            // keeps it even when only one group has selections.
            var isMasterGroupingEnabled = AllPickerGroups.Count > 1;
            if (_allPickerGroupsShown)
            {
                // The active view's search text is stored, then its source is filtered into its
                // filtered collection by reference, and the returned rows replace the table.
                _allPickerGroupsSearchText = SearchText;
                ForceTableModels = ForceTableViewV2Utils.FilterGroups(ref AllPickerGroups, ref AllFilteredPickerGroups, SearchText, isMasterGroupingEnabled);
            }
            else
            {
                _selectedPickerGroupsSearchText = SearchText;
                ForceTableModels = ForceTableViewV2Utils.FilterGroups(ref SelectedPickerGroups, ref SelectedFilteredPickerGroups, SearchText, isMasterGroupingEnabled);
            }

            UpdateForceTableUI();
        }
        
        private void UpdateSelectedPickerGroups()
        {
            SelectedPickerGroups.Clear();
            // For each group with a selected item, a deep copy is made and its unselected items
            // are removed.
            var selectedGroups = AllPickerGroups.Where(x => x.GroupItems.Any(y => y.IsSelected));
            
            foreach (var group in selectedGroups)
            {
                var selectedGroup = group.DeepCopy();
                // The loop walks the source group's items while removing from the copy's list, so
                // the list being enumerated is not modified.
                foreach (var groupItem in group.GroupItems)
                {
                    if (!groupItem.IsSelected)
                    {
                        selectedGroup.GroupItems.Remove(groupItem);
                    }
                }
                SelectedPickerGroups.Add(selectedGroup);
            }
            
            // The filtered selected copy is reset to the full selected set, dropping any
            // selected-view search narrowing until the next filter pass.
            ForceTableViewV2Utils.DeepCopyPickerGroupCollection(SelectedPickerGroups, ref SelectedFilteredPickerGroups);
        }

        private void UpdateSelectionIconColors()
        {
            // Colors are managed only for required pickers.
            if (!PickerProperty.IsRequired) return;

            if (SelectedValuesCount == 1)
            {
                // A lone selected value is drawn black, marking the value that PickerValueTapped
                // will refuse to deselect.
                SelectedPickerValues.First().SelectionIconColor = Color.Black;
            }
            else if (SelectedValuesCount > 1)
            {
                // Once more than one value is selected, any black icon goes back to the
                // ActionColor resource.
                SelectedPickerValues.Where(x => x.SelectionIconColor == Color.Black).ForEach(x => x.SelectionIconColor = (Color) Application.Current.Resources["ActionColor"]);
            }
        }

        private void AddOrRemoveValueInSelectedPickerGroups(IPickerValue tappedValue, ForceTableGroupModel<IPickerValue> tappedValueParentGroup)
        {
            // On select, the value is appended to its group's copy, or a new copy holding only
            // this value is added. On deselect, the value is removed and an emptied group is
            // dropped.
            var selectedGroup = SelectedPickerGroups.FirstOrDefault(x => x.GroupId == tappedValueParentGroup.GroupId);
            
            if (tappedValue.IsSelected)
            {
                if (selectedGroup is null)
                {
                    // Copying and then clearing keeps the group's own fields without its items.
                    // The tapped value instance itself is added, so its selection state is shared
                    // with AllPickerGroups.
                    selectedGroup = tappedValueParentGroup.DeepCopy();
                    selectedGroup.GroupItems.Clear();
                    selectedGroup.GroupItems.Add(tappedValue);
                    SelectedPickerGroups.Add(selectedGroup);
                }
                else
                {
                    selectedGroup.GroupItems.Add(tappedValue);
                    selectedGroup.IsSelected = tappedValueParentGroup.IsSelected;
                }
            }
            else
            {
                // The value was selected before this tap, so its group is expected to be present
                // here.
                selectedGroup.GroupItems.Remove(tappedValue);
                selectedGroup.IsSelected = tappedValueParentGroup.IsSelected;
                if (selectedGroup.GroupItems.Count == 0)
                {
                    SelectedPickerGroups.Remove(selectedGroup);
                }
            }
            
            // The filtered copy is refreshed from the updated selected groups.
            ForceTableViewV2Utils.DeepCopyPickerGroupCollection(SelectedPickerGroups, ref SelectedFilteredPickerGroups);
            
            SwitchViewIconIsVisible = SelectedPickerGroups.Count > 0;
            
            // Deselecting the last selected value while in Selected sends the popup back to All.
            if (!SwitchViewIconIsVisible && !_allPickerGroupsShown)
            {
                SwitchView();
            }
        }
        
        private void RemoveFromForceTableModels(IPickerValue value,ForceTableGroupModel<IPickerValue> valueParentGroup)
        {
            // at this point, we want to update the collection of items
            // if there are any items related to the tapped item - remove them
            var groupValuesStillSelected = valueParentGroup.GroupItems.Count(x => x.IsSelected);
            // If no value of the group remains selected, its header row is removed. Otherwise the
            // header's IsSelected is cleared, since one of its values was just deselected.
            var valueParentGroupInCollection = ForceTableModels.FirstOrDefault(x => x is ForceTableGroupModel<IPickerValue> group && group.GroupId == valueParentGroup.GroupId);
            if (groupValuesStillSelected == 0)
            {
                ForceTableModels.Remove(valueParentGroupInCollection);
            }
            else
            {
                if (valueParentGroupInCollection is ForceTableGroupModel<IPickerValue> valueParentGroupSingle)
                {
                    valueParentGroupSingle.IsSelected = false;
                }
            }

            // A positive bottom margin marks the row that spaces off its group, so that spacing
            // moves to the row before it. For example, with rows header, v1, v2(8), removing v2
            // gives v1 a margin of 8.
            if (value.BottomMargin > 0)
            {
                var valueIndex = ForceTableModels.IndexOf(value);
                if (valueIndex > 0)
                {
                    ForceTableModels[valueIndex - 1].BottomMargin = 8;
                }
            }
            
            ForceTableModels.Remove(value);
            
            UpdateForceTableUI();;
        }

        private void UpdateForceTableModelsForSelectedGroup(ForceTableGroupModel<IPickerValue> group)
        {
            // The group's value rows are assumed to sit right after its header. For example, a
            // header at 4 with three rows removes index 5 three times.
            var indexOfGroup = ForceTableModels.IndexOf(group);

            var groupItemsCountInCollection = ForceTableModels.Where(x => x is PickerValueModelCore value && value.GroupId.GetValueOrDefault(0) == group.GroupId).Count();
            for (var i = 0; i < groupItemsCountInCollection; i++)
            {
                ForceTableModels.RemoveAt(indexOfGroup + 1);
            }

            var selectedGroup = SelectedFilteredPickerGroups.FirstOrDefault(x => x.GroupId == group.GroupId);
            if (selectedGroup != null)
            {
                var newGroupItems = selectedGroup.GroupItems;
                // Rows are re-inserted from the filtered selected copy, and only the last one gets
                // margin 8. With two items they land at 5 and 6, and 6 gets the margin.
                for (var i = 0; i < newGroupItems.Count; i++)
                {
                    var newGroupItem = newGroupItems[i];
                    newGroupItem.BottomMargin = i == newGroupItems.Count - 1 ? 8 : 0;
                    ForceTableModels.Insert(indexOfGroup + i + 1, newGroupItem);
                }

                group.IsSelected = selectedGroup.IsSelected;
            }
            else
            {
                // When the group no longer has selected values, its header row is removed as well.
                ForceTableModels.RemoveAt(indexOfGroup);
            }
            
            UpdateForceTableUI();
        }
    }
}

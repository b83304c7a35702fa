/*
 * Runs a single-choice value picker popup. Tapping a value clears every selection across all
 * groups, toggles the tapped value and closes the popup at once. Closing writes the choice into
 * the bound property and returns it as the popup result. Taps on a group label or its icons only
 * expand or collapse groups, search text re-filters them, and both refresh the table afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.Utils;
using Prism.Navigation;
using Prism.Events;


namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers
{
    public class SingleSelectValuePickerPopupViewModel : BaseValuePickerPopupViewModel<SingleSelectProperty>
    {
        public SingleSelectValuePickerPopupViewModel(INavigationService navigationService, 
            IDialogService dialogService, IAnalytics analytics, IPickerService pickerService, 
            IEventAggregator eventAggregator, IFennofenScheduler fennofenScheduler, ErrorCatcher errorCatcher) : 
            base(navigationService, dialogService, analytics, 
                pickerService, eventAggregator, errorCatcher, fennofenScheduler)
        {
        }

        public override async Task InitializeAsync(INavigationParameters parameters) 
        {
            await ErrorCatcher.WrapAsync(async ()=>
            {
                await base.InitializeAsync(parameters);
            }, null, async (ex) =>
            {
                // If base initialization throws, the popup is closed with a null result.
                await SetPopupResult<SingleSelectProperty>(null);
            }, null);
        }

        protected override async Task ClosePopup()
        {
            var singleSelectValue = SelectedPickerValues.FirstOrDefault();

            // With no selection, every argument is null, so the property's value, value id and
            // external id are all cleared.
            PickerProperty?.UpdateValue(singleSelectValue?.Value, singleSelectValue?.ValueId, singleSelectValue?.ExternalValueId);

            if (singleSelectValue != null)
            {
                // The owning group is found by matching display text, so the first group holding
                // an item with that text is used.
                var group = AllPickerGroups.FirstOrDefault(g => g.GroupItems.Any(gi => gi.Value == singleSelectValue.Value));
                // A group id of 0 leaves the plain value; any other id prefixes the label, so
                // group "Fruit" and value "Apple" give "Fruit: Apple".
                if (group.GroupId != 0 && PickerProperty != null)
                {
                    PickerProperty.TypedValue = $"{group?.Label}: {singleSelectValue?.Value}";
                }
            }
            
            await SetPopupResult(singleSelectValue);
        }

        protected override async Task PickerValueTapped(IPickerValue tappedValue)
        {
            // Don't unselect a required item!
            if (tappedValue.IsSelected && PickerProperty.IsRequired)
                return;
            
            // Clear other values
            var selectedVal = tappedValue.IsSelected;

            // Clears items in all groups, not only the filtered ones, so at most one value stays
            // selected.
            AllPickerGroups.SelectMany(x => x.GroupItems).ForEach(x=> x.IsSelected = false);

            // Tapping the already selected value of an optional property leaves nothing selected,
            // so closing returns null.
            tappedValue.IsSelected = !selectedVal;
            await ClosePopup();
        }
        
        protected override void GroupLabelTapped(ForceTableGroupModel<IPickerValue> group)
        {
            ForceTableViewV2Utils.HandleGroupExpansion(group, AllFilteredPickerGroups, ForceTableModels);
            UpdateForceTableUI();
        }
        
        protected override void GroupExpansionIconTapped(ForceTableGroupModel<IPickerValue> group)
        {
            ForceTableViewV2Utils.HandleGroupExpansion(group, AllFilteredPickerGroups, ForceTableModels);
            UpdateForceTableUI();
        }

        /// <summary>
        /// In single-select mode the group selection icon only expands or collapses the group; it
        /// selects nothing.
        /// </summary>
        protected override void GroupSelectionIconTapped(ForceTableGroupModel<IPickerValue> group)
        {
            ForceTableViewV2Utils.HandleGroupExpansion(group, AllFilteredPickerGroups, ForceTableModels);
            UpdateForceTableUI();
        }

        protected override void FilterValuesInternal()
        {
            // The last argument is true only when there are several groups; the ref arguments let
            // the helper replace both group lists.
            ForceTableModels = ForceTableViewV2Utils.FilterGroups(ref AllPickerGroups, ref AllFilteredPickerGroups, 
                SearchText, AllPickerGroups.Count > 1);
            UpdateForceTableUI();
        }
    }
}

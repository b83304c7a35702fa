/*
 * Opens single-choice picker popups and returns the chosen value. Each method marks the value
 * whose Id equals selectedValue as selected, enables controls, then navigates to a picker view
 * model and awaits its result. The grouped variant falls back to the plain picker for small
 * ungrouped lists and uses the item picker when the model contains items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;

namespace VelbeRa.Fennofen.Forms.UI.Builders
{
    public class PopUpSelectionBuilder : IPopUpSelectionBuilder
    {
        private readonly IControlsService _controlsService;

        public PopUpSelectionBuilder(IControlsService controlsService)
        {
            _controlsService = controlsService;
        }

        public async Task<PickerValueModelCore> ShowSingleSelect(NavigationViewModel viewModel, List<PickerValueModelCore> values, int selectedValue = -1)
        {
            // Check if we have a default value from the profile (shared process or user profile)
            if (selectedValue >= 0 && values != null)
            {
                // With the default of -1, nothing is preselected. Only the first value with a
                // matching Id is marked; no match changes nothing, and other values keep their
                // current IsSelected.
                var selectedIndex = values.FirstOrDefault(v => v.Id == selectedValue);
                if (selectedIndex != null)
                {
                    selectedIndex.IsSelected = true;
                }
            }

            _controlsService.EnableControls();

            // Then open the popup
            return await viewModel.NavigateToAndGetResult<SimplePickerPopupViewModel, PickerValueModelCore>(values);
        }

        public async Task<PickerValueModelCore> ShowSingleSelectWithGroups(NavigationViewModel viewModel, PickerModelCore pickerModel, int selectedValue = -1)
        {
            // For example, no groups and 9 values use the plain picker, while 10 values or any
            // group continue to the grouped path.
            if (((pickerModel.Groups == null || pickerModel.Groups.Count == 0) && pickerModel.Values.Count < 10))
            {
                return await ShowSingleSelect(viewModel, pickerModel.Values, selectedValue);
            }
            // Check if we have a default value from the profile (shared process or user profile)
            if (selectedValue >= 0)
            {
                var selectedIndex = pickerModel.Values.FirstOrDefault(v => v.Id == selectedValue);
                if (selectedIndex != null)
                {
                    selectedIndex.IsSelected = true;
                }
            }

            // Whichever picker opens, the item picker's IPickerValue result is cast with as, so a
            // result of another type comes back null.
            _controlsService.EnableControls();

            // Then open the popup
            if (pickerModel.ContainsItems)
                return (await viewModel.NavigateToAndGetResult<SingleSelectItemPickerPopupViewModel, IPickerValue>(pickerModel)) as PickerValueModelCore;
            else
                return await viewModel.NavigateToAndGetResult<SimplePickerPopupViewModel, PickerValueModelCore>(pickerModel);
        }
    }
}

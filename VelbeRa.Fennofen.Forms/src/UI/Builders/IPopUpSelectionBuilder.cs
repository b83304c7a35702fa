using System.Collections.Generic;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Builders
{
    /// <summary>Opens the simple single-choice picker popup and returns the chosen value (null when dismissed).</summary>
    public interface IPopUpSelectionBuilder
    {
        Task<PickerValueModelCore> ShowSingleSelect(NavigationViewModel viewModel, List<PickerValueModelCore> values, int selectedValue = -1);
        Task<PickerValueModelCore> ShowSingleSelectWithGroups(NavigationViewModel viewModel, PickerModelCore pickerModel, int selectedValue = -1);
    }
}

/*
 * Backs a picker control for a multi-select property: its command opens one of two popups, chosen
 * by the property's field type, and hands the property itself to that popup. A visibility flag,
 * checked and set under a lock, makes an overlapping call return at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers
{
    public class MultiSelectPickerViewModel : NavigationViewModel
    {
        private readonly MultiSelectProperty _pickerProperty;
        private bool _isPopupVisible;

        public MultiSelectPickerViewModel(
            MultiSelectProperty pickerProperty,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IAnalytics analytics,
            ErrorCatcher errorCatcher) : base(null, analytics, errorCatcher, dialogService, eventAggregator) {
            _pickerProperty = pickerProperty;
            ShowPickerCommand = new SingleClickCommandAsync(ShowPicker);
            
            // Replaces a null selection with an empty list, so the popups always receive a list
            // rather than null.
            if (_pickerProperty.SelectedValueIds == null) {
                _pickerProperty.SelectedValueIds = new List<int>();
            }
        }

        public bool IsPopupVisible {
            get => _isPopupVisible;
            set => SetPropertyOnUiThread(ref _isPopupVisible, value);
        }

        public ICommand ShowPickerCommand { get; }

        public Task ShowPicker() {
            // The check and the set share one lock, so two simultaneous calls cannot both pass the
            // check.
            lock (this) {
                if (IsPopupVisible)
                {
                    return Task.CompletedTask;
                }

                IsPopupVisible = true;
            }

            // Item-picker fields open the item popup; every other field type goes to the value
            // popup.
            if (_pickerProperty.DtoType == ItemFieldTypeDTO.ItemPicker)
            {
                EventAggregator?.NavigateTo<MultiSelectItemPickerPopupViewModel>(_pickerProperty);
            }
            else
            {
                EventAggregator?.NavigateTo<MultiSelectValuePickerPopupViewModel>(_pickerProperty);
            }

            // Clearing the flag after navigation is requested lets the next call open a popup
            // again.
            IsPopupVisible = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Mirrors the underlying property's read-only setting for the control.
        /// </summary>
        public bool ReadOnly => _pickerProperty.ReadOnly;
    }
}

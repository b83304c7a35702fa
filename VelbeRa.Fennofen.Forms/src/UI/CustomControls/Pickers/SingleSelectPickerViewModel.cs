/*
 * Backs a single-select field. Its command opens a picker popup for the wrapped property: the item
 * picker when the property's type is Item, the value picker otherwise. A visibility flag, checked
 * and set under a lock, stops a second tap from starting another popup while one is being opened.
 * ReadOnly passes through the property's own setting.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;
using VelbeRa.Fennofen.Core.Analytics;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers
{
    public class SingleSelectPickerViewModel : NavigationViewModel
    {
        private readonly SingleSelectProperty _pickerProperty;

        /// <summary>
        /// IsPopupVisible
        /// </summary>
        private bool _isPopupVisible;

        public SingleSelectPickerViewModel(SingleSelectProperty pickerProperty, Prism.Events.IEventAggregator eventAggregator, IDialogService dialogService, IAnalytics analytics, ErrorCatcher errorCatcher) : base(null, analytics, errorCatcher, dialogService, eventAggregator)
        {
            _pickerProperty = pickerProperty;
            // SingleClickCommandAsync wraps ShowPicker as the command the control binds to.
            ShowPickerCommand = new SingleClickCommandAsync(ShowPicker);
        }

        public bool IsPopupVisible
        {
            get => _isPopupVisible;
            set => SetPropertyOnUiThread(ref _isPopupVisible, value);
        }

        public ICommand ShowPickerCommand { get; }

        public Task ShowPicker()
        {
            // The check and the set are done under one lock, so two concurrent calls cannot both
            // see false. The second call returns a completed task without navigating.
            lock (this)
            {
                if (IsPopupVisible)
                {
                    return Task.CompletedTask;
                }

                IsPopupVisible = true;
            }

            if (_pickerProperty.DtoType == ItemFieldTypeDTO.Item)
            {
                // If EventAggregator is null, no popup opens, but the flag is still reset below.
                EventAggregator?.NavigateTo<SingleSelectItemPickerPopupViewModel>(_pickerProperty);
            }
            else
            {
                EventAggregator?.NavigateTo<SingleSelectValuePickerPopupViewModel>(_pickerProperty);
            }

            // The flag is cleared as soon as the NavigateTo call returns, so it guards only that
            // span.
            IsPopupVisible = false;
            return Task.CompletedTask;
        }

        public bool ReadOnly => _pickerProperty.ReadOnly;
    }
}

/*
 * Shows a popup for choosing one picker value, controlled by the view model set as its binding
 * context. That view model is cached when the context is set, and it must be set before the popup
 * appears. While the popup is showing, it listens to the view model's DestroyLoadingItems event.
 * Background taps and back presses both call the view model's close command.
 */
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ItemPickers
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SingleSelectItemPickerPopup : BasePopup<Core.Models.IPickerValue>
    {
        /// <summary>
        /// Set from the binding context; stays null when the context is some other type.
        /// </summary>
        SingleSelectItemPickerPopupViewModel _vm;

        public SingleSelectItemPickerPopup()
        {
            InitializeComponent();

            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                _vm = BindingContext as SingleSelectItemPickerPopupViewModel;

                ReferenceCounter.Add(BindingContext);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the view model keeps no handler while
            // the popup is hidden.
            _vm.DestroyLoadingItems += DestroyLoadingItems;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.DestroyLoadingItems -= DestroyLoadingItems;
        }
        
        #region Events
        protected override bool OnBackgroundClicked()
        {

            ClosePopup();
            // Returning true marks the tap as handled, so the popup is closed only through
            // ClosePopupCommand.
            return true;
        }

        /// <summary>
        /// Close the popup when user clicks the back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosePopup();
            return true;
        }
        #endregion

        #region Methods
        private void DestroyLoadingItems()
        {
            forceTable.Destroy();
        }

        private void ClosePopup()
        {
            if (BindingContext is SingleSelectItemPickerPopupViewModel vm)
            {
                vm.ClosePopupCommand.Execute(null);
            }
        }
        #endregion
    }
}

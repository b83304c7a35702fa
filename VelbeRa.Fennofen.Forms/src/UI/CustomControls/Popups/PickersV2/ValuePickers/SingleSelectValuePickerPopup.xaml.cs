/*
 * Shows a popup for picking one value, with the bound view model driving both its loading items
 * and its closing. It handles the view model's DestroyLoadingItems event only while on screen, and
 * sends background taps and the back button to the view model's ClosePopupCommand.
 */
using Rg.Plugins.Popup.Animations;
using SkiaSharp;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ValuePickers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelectValuePickerPopup : BasePopup<IPickerValue>
    {
        private SingleSelectValuePickerPopupViewModel _vm;

        public SingleSelectValuePickerPopup()
        {
            InitializeComponent();
            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // The "as" cast gives null for any other context type, so OnAppearing needs a
                // matching view model bound first.
                _vm = BindingContext as SingleSelectValuePickerPopupViewModel;
                ReferenceCounter.Add(BindingContext);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so the view model holds this handler only
            // while the popup is shown.
            _vm.DestroyLoadingItems += DestroyLoadingItems;
        }

        public void DestroyLoadingItems()
        {
            forceTable.Destroy();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _vm.DestroyLoadingItems -= DestroyLoadingItems;
        }

        protected override bool OnBackgroundClicked()
        {
            Close();
            // Returning true marks the tap handled, leaving dismissal to the view model's close
            // command.
            return true;
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            return true;
        }

        private void Close()
        {
            (BindingContext as SingleSelectValuePickerPopupViewModel)?.ClosePopupCommand.Execute(null);
        }
    }
}

/*
 * Shows a popup whose result is a list of picker values, driven by a view model taken from its
 * binding context. While visible it listens for the view model's DestroyLoadingItems event to tear
 * down the table control, and it routes back-button presses and background taps to the view
 * model's close command.
 */
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ValuePickers
{
	using System.Collections.Generic;
	using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView;
	using VelbeRa.Fennofen.Core.Models;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectValuePickerPopup : BasePopup<List<IPickerValue>>
	{
		MultiSelectValuePickerPopupViewModel _vm;

		public MultiSelectValuePickerPopup ()
		{
			InitializeComponent ();

			MemoryDiagnostics.ReferenceCounter.Add(this);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			
			if (BindingContext != null)
			{		
				// The `as` cast leaves _vm null when the context is another type, so OnAppearing
				// would then throw when subscribing.
				_vm = BindingContext as MultiSelectValuePickerPopupViewModel;
				MemoryDiagnostics.ReferenceCounter.Add(BindingContext);
			}
		}
		
        protected override bool OnBackgroundClicked()
        {
            Close();
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing, so the view model's event does not
            // keep this popup reachable after it is hidden.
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

        protected override bool OnBackButtonPressed()
        {
            Close();
            return true;
        }

        private void Close()
        {
            // When the binding context is not this view model type, closing silently does nothing.
            if (BindingContext is MultiSelectValuePickerPopupViewModel vm)
            {
                vm.ClosePopupCommand.Execute(null);
            }
        }
    }
}

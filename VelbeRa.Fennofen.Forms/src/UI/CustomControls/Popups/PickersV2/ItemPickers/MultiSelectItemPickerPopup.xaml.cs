/*
 * Code-behind for a multi-select picker popup whose result type is a list of picker values. The
 * view model comes from the binding context. While the popup is visible it handles the view
 * model's DestroyLoadingItems event. Back-button and background taps close it through the view
 * model's command.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ItemPickers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectItemPickerPopup : BasePopup<List<IPickerValue>>
	{
		/// <summary>
		/// Set when the binding context changes, so the context must be set before OnAppearing
		/// dereferences it.
		/// </summary>
		private MultiSelectItemPickerPopupViewModel _vm;

		public MultiSelectItemPickerPopup()
		{
			InitializeComponent();

			ReferenceCounter.Add(this);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A cleared binding context leaves the previous view model in _vm.
			if (BindingContext is null) return;
			_vm = BindingContext as MultiSelectItemPickerPopupViewModel;
			ReferenceCounter.Add(BindingContext);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_vm.DestroyLoadingItems += DestroyLoadingItems;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unsubscribing mirrors OnAppearing, so the view model stops holding this popup once
			// hidden.
			_vm.DestroyLoadingItems -= DestroyLoadingItems;
		}

		protected override bool OnBackgroundClicked()
		{
			ClosePopup();
			// Returning true marks the tap handled, leaving closing to the view model's command.
			return true;
		}

		protected override bool OnBackButtonPressed()
		{
			ClosePopup();
			return true;
		}

		private void DestroyLoadingItems()
		{
			forceTable.Destroy();
		}

		private void ClosePopup()
		{
			(BindingContext as MultiSelectItemPickerPopupViewModel)?.ClosePopupCommand.Execute(null);
		}
	}
}

using System;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cards
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChildCardHeader : ContentView
	{
		/// <summary>
		/// Must match the OnPlatform branches in the XAML: UWP uses SearchFieldUWP, Android and iOS
		/// use SearchFieldAndroidAndiOS.
		/// </summary>
		private View SearchField => Device.RuntimePlatform == "UWP" ? SearchFieldUWP : (View)SearchFieldAndroidAndiOS;

		public ChildCardHeader()
		{
			InitializeComponent();
		}

		public void OnScanClicked(object sender, EventArgs e)
		{
			// Analytics stays null when the binding context is not a ChildListViewModel; the
			// reader is still created.
			var childListViewModel = this.BindingContext as ChildListViewModel;
			IAnalytics analytics = childListViewModel?.Analytics;
			IDialogService dialogService = AppContainer.Resolve<IDialogService>();
			var barcodeReader = new BarCodeReader(analytics, dialogService);
			// Double check if the source is a entry, if not, fetch it manually.
			// When the sender is passed trough a event from the field, this works.
			// When the sender is passed through a gesture recognizer or tooling, the sender is passed as Button...
			// So a manual check needs to be done.
			var sourceField = ((sender is ITextEntry) ? sender : SearchField);
			barcodeReader.ReadCode(sourceField, null);
		}

		/// <summary>
		/// Emptying the field also hides this button, whose visibility is bound to the inverse of
		/// IsEmpty.
		/// </summary>
		private void OnResetButtonClicked(object sender, EventArgs e)
		{
			(Device.RuntimePlatform == "UWP" ? SearchFieldUWP : SearchFieldAndroidAndiOS).Text = string.Empty;
		}
	}
}

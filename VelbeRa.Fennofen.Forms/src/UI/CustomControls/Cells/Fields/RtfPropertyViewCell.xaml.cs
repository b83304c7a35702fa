/*
 * Opens rich-text content from a view cell: when the network and server are reachable, it
 * navigates to RtfWebViewModel with the bound RtfProperty; otherwise it shows a limited-data
 * error.
 */
using System;
using LocalizationResources;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.CustomControls.RtfWebView;
using Trace;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RtfPropertyViewCell
	{
		public RtfPropertyViewCell()
		{
			InitializeComponent();
		}

		private void OnRtfPopupRequested(object sender, EventArgs e)
		{
			// A binding context that is not an RtfProperty ignores the request.
			if (!(BindingContext is RtfProperty rtfProperty))
				return;

			var networkStateService = AppContainer.Container.Resolve<INetworkStateService>();
			if (networkStateService.IsNetworkConnectedAndServerReachable() is false)
			{
				var dialogService = AppContainer.Container.Resolve<IDialogService>();
				// The dialog is not awaited; navigation is skipped.
				dialogService.ShowErrorAsync(AppResources.LimitedDataError);
				return;
			}

			// A null EventAggregator silently prevents navigation.
			rtfProperty.EventAggregator?.NavigateTo<RtfWebViewModel>(rtfProperty);
		}
	}
}

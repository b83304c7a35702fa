/*
 * A debug popup that shows diagnostic values and offers buttons to force a garbage collection,
 * toggle the debug rainbow setting and turn on debug caching. On appearing, it starts
 * UpdateViewInfo without awaiting it. That method shows a busy indicator, builds the list of
 * read-only text rows on a thread-pool task and binds the rows to InfoStack. The rows come from
 * the event log storage, the SignalR service, app info and the binding context, which must be a
 * DebugPageViewModel before the page appears. The page and each non-null binding context are
 * registered with MemoryDiagnostics.ReferenceCounter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using VelbeRa.Fennofen.Core.Models;

using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Analytics.Storage;

using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Core.Analytics.Data;
using Xamarin.Essentials;

namespace VelbeRa.Fennofen.Forms.UI.Pages.DebugPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebugPage : BasePopup
    {
        public DebugPage()
        {
            InitializeComponent();

            MemoryDiagnostics.ReferenceCounter.Add(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The returned task is discarded, so OnAppearing returns before the list is filled and
            // the button label below is set at once.
            _ = UpdateViewInfo();
			DebugRainbowsButton.Text = PersistentAppContext.EnableDebugRainbow ? "Disable DebugRainbow" : "Enable DebugRainbow";
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

			if (this.BindingContext != null)
			{
				MemoryDiagnostics.ReferenceCounter.Add(this.BindingContext);
			}
        }

        private async Task UpdateViewInfo()
        {
            BusyIndicator.IsVisible = true;
            // This waits 100 ms after the busy indicator is shown and before the list is built.
            await Task.Delay(100);
            // The await resumes on the UI context, so setting ItemsSource and hiding the indicator
            // happen after the background list is complete.
            InfoStack.ItemsSource = await GetInfoList();
            BusyIndicator.IsVisible = false;
        }

        private Task<List<IProperty>> GetInfoList()
        {
            return Task.Run(async () =>
            {
                List<IProperty> list = new List<IProperty>();

                // Log Output
                List<EventLog> logs = await AppContainer.Resolve<IEventStorage>().GetLogs();
                int totalCount = logs.Count;
                // A log counts as a page view only if it is not an exception and its message ends
                // with "showed". For example, "Home showed" is counted, but an exception entry
                // ending in "showed" is not.
                int viewTrackCount = logs.Where(p => !p.IsException && p.Message.EndsWith("showed")).Count();
                int exceptionsCount = logs.Where(p => p.IsException).Count();

                IAnalytics analytics = AppContainer.Resolve<IAnalytics>();
                // Signalr Connection
                ISignalRService signalRService = AppContainer.Resolve<ISignalRService>();

                // The cast throws if the binding context is another type. A null context makes vm
                // null, so reading CurrentProfile then throws.
                DebugPageViewModel vm = (DebugPageViewModel)this.BindingContext;

                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "AppVersion", Value = AppInfo.VersionString }));
                // Without a profile the list has 7 rows. With a profile it has 10, and ApiInfo and
                // UserInfo must then be non-null.
                if (vm.CurrentProfile != null)
                {
                    list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Server url", Value = vm.CurrentProfile.ApiInfo.ApiUrl }));
                    list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Server version", Value = vm.CurrentProfile.ApiInfo.ApiVersion }));
                    list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "User Name", Value = vm.CurrentProfile.UserInfo.Name }));
                }
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Memory Used", Value = Analytics.GetUsedMemoryInMegabytes() }));
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Total Event Count", Value = totalCount.ToString() }));
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Page View Count", Value = viewTrackCount.ToString() }));
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "Exceptions Count", Value = exceptionsCount.ToString() }));
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "SignalR Status", Value = GetSignalRStatus(signalRService) }));
                list.Add(new TextProperty(new ItemProperty { ItemFieldType = ItemFieldTypeDTO.Text, IsReadOnly = true, ScreenLabel = "SignalR Connection Type", Value = signalRService.TransportName }));

                return list;
            });
        }

        private string GetSignalRStatus(ISignalRService service)
        {
            // IsConnecting is checked first, so "Connecting" is reported even if IsConnected is
            // also true.
            if (service.IsConnecting)
            {
                return "Connecting";
            }
            else if (service.IsConnected)
            {
                return "Connected";
            }
            return "Disconnected";
        }

        private void GC_Collect(object sender, EventArgs e)
        {
            GC.Collect();
            // Waiting for finalizers before collecting again lets objects released by finalizers
            // be reclaimed in the later passes.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.Collect();
        }

        private void OnClick_DebugRainbows(object sender, EventArgs e)
        {
             PersistentAppContext.SetEnableDebugRainbow(!PersistentAppContext.EnableDebugRainbow);

			// The label is read back from the stored setting after the toggle, so it reflects the
			// new state.
			DebugRainbowsButton.Text = PersistentAppContext.EnableDebugRainbow ? "Disable DebugRainbow" : "Enable DebugRainbow";
		}

		private void OnClick_DebugCaching(object sender, EventArgs e)
		{
			// This passes true on every click, so the setting is only ever switched on from this
			// page.
			PersistentAppContext.SetEnableDebugCaching(true);
		}
	}
}

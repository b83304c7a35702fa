/*
 * Lets a caller await which tab was chosen: each appearance starts a new pending task, and
 * disappearing completes it with the view model's selected tab.
 */
using System.Threading.Tasks;

using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;

using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.TabsPopup
{
	public partial class TabsPopup : BasePopup
	{
		TaskCompletionSource<TabItem> _taskCompletionSource;

		/// <summary>
		/// Read only after OnAppearing, since the source is created there.
		/// </summary>
		public Task<TabItem> PopupClosedTask => _taskCompletionSource.Task;

		public TabsPopup()
		{
			this.InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			_taskCompletionSource = new TaskCompletionSource<TabItem>();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Requires BindingContext to be a TabsPopupViewModel.
			_taskCompletionSource.SetResult(((TabsPopupViewModel)BindingContext).SelectedTab);
		}
	}
}

/*
 * Code-behind for a page that hides its navigation bar, applies debug and status-bar styling and
 * starts the Loading animation on each appearance.
 */
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.AppLinks
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppLinksPage : ContentPage
	{
		public AppLinksPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnAppearing()
		{
			DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
			DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();
			base.OnAppearing();
			Loading.Play();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so the hardware back button cannot
			// leave this page.
			return true;
		}
	}
}

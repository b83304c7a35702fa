/*
 * Code-behind for a full-screen loading page. Construction hides the navigation bar. Each time the
 * page appears, it applies the debug-rainbow flag and the status-bar theme, then starts the
 * Loading animation.
 */
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Popups;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileLoadingPage : ContentPage
    {
        public ProfileLoadingPage()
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
            // Returning true marks the back press as handled, so back does nothing while loading
            // runs.
            return true;
        }
    }
}

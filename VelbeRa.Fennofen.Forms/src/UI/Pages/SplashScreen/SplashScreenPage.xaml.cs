/*
 * Code-behind for the splash page. It hides the navigation bar and registers the page and each
 * non-null binding context with ReferenceCounter for memory diagnostics. Each time the page
 * appears, it applies the debug-rainbow setting and the status bar theme before the base
 * OnAppearing runs.
 */
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;

namespace VelbeRa.Fennofen.Forms.UI.Pages.SplashScreen
{
    /// <summary>
    /// Splashscreen displayed on all apps while first loading
    /// </summary>
    public partial class SplashScreenPage
    {
        public SplashScreenPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }

        protected override void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            // DependencyService.Get returns null when no implementation is registered, and "?."
            // then skips the theme call.
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();
            base.OnAppearing();
        }
    }
}

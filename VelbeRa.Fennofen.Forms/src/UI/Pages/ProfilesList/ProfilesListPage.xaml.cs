/*
 * Code-behind for a profiles list page that registers itself and each non-null binding context
 * with ReferenceCounter, sets up the header logo and status bar theme when the page appears,
 * notifies the logo when it disappears, and updates the view model's column count whenever the
 * page is resized.
 */
using VelbeRa.Controls.Behaviors;
using VelbeRa.Controls.Layouts;
using VelbeRa.Controls.Utils.SizeUtils;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilesListPage
    {
        public ProfilesListPage() {
            InitializeComponent();

            ReferenceCounter.Add(this);
        }

        protected override void OnAppearing() {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);

            // Using the custom status bar style manager
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();

            // The header logo's binding context must be a LogoViewModel, because the
            // null-forgiving operator only silences the warning and a null here throws.
            var logo = CustomHeaderView.LogoIndicatorView.BindingContext as LogoViewModel;
            logo!.IsProfilesPage = true;
            logo.OnAppearing();

            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            (CustomHeaderView.LogoIndicatorView.BindingContext as LogoViewModel).OnDisappearing();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // Skipping null means clearing the BindingContext registers nothing.
            if (BindingContext is not null)
                ReferenceCounter.Add(BindingContext);
        }

        protected override void OnSizeAllocated(double width, double height) {
            if (BindingContext is ProfilesListViewModel viewModel) {
                // CalculateColumnCount takes no arguments, so the width and height allocated here
                // are not passed to it.
                viewModel.ColumnCount = SizeUtils.CalculateColumnCount();
            }

            base.OnSizeAllocated(width, height);
        }
    }
}

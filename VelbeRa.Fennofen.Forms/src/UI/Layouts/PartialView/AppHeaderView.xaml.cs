/*
 * Header bar view that turns back-button and menu-button taps into actions on the bound
 * FennofenViewModel, recording each tap as an internal OpenTelemetry activity. Its public methods
 * forward appearing, disappearing, state reset and animation setup to the LogoViewModel bound on
 * the embedded LogoIndicatorView.
 */
using System;
using System.Diagnostics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Layouts.PartialView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppHeaderView
    {
        public AppHeaderView()
        {
            InitializeComponent();
        }

        private void BackButton_OnClicked(object sender, EventArgs e)
        {
            // The using declaration keeps the activity open until the method returns, so the
            // navigation call runs inside it; if the binding context is not a FennofenViewModel,
            // only the activity is recorded.
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal,
                tags: OpenTelemetryUtils.GetLogProperties("App Header",
                    $"User tapped on the back button."),
                name: "User interacted with UI.");
            (BindingContext as FennofenViewModel)?.NavigateBack();
        }

        private void NavigationsButton_OnClicked(object sender, EventArgs e)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal,
                tags: OpenTelemetryUtils.GetLogProperties("App Header",
                    $"User tapped on the navigation menu button."),
                name: "User interacted with UI.");
            if (this.BindingContext is FennofenViewModel md)
            {
                // Each tap flips the flag, so two taps leave the navigation list as it was.
                md.IsShowListNavigation = !md.IsShowListNavigation;
            }
        }

        public void OnAppearing()
        {
            // LogoIndicatorView's binding context must be a LogoViewModel here and in the methods
            // below, since vm is used without a null check.
            var vm = LogoIndicatorView.BindingContext as LogoViewModel;
            // The flag is cleared before OnAppearing receives the logo stack.
            vm.IsProfilesPage = false;
            vm.OnAppearing(LogoIndicatorView.logoViewStack);
        }

        public void OnDisappearing()
        {
            var vm = LogoIndicatorView.BindingContext as LogoViewModel;
            vm.OnDisappearing();
        }

        public void InitState()
        {
            var vm = LogoIndicatorView.BindingContext as LogoViewModel;
            vm.InitState();
        }

        public void InitLogoAnimation()
        {
            var vm = LogoIndicatorView.BindingContext as LogoViewModel;
            vm.InitAnimation();
        }
    }
}

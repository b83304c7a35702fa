/*
 * Popup where a profile URL is typed in and checked, with the view model taken from
 * BindingContext. While the popup is visible it listens to the view model's ScrollToTop event to
 * bring the error view into sight. Finishing the entry hands off to the view model's
 * CheckUrlCommand.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    using VelbeRa.Fennofen.Forms.Common;
    using VelbeRa.Fennofen.Forms.Extensions;
    using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
    using VelbeRa.Fennofen.Forms.Services;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.DebugRainbows;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileUrlValidationPopup : BasePopup
    {
        private ProfileUrlValidationViewModel _viewModel => BindingContext as ProfileUrlValidationViewModel;

        public ProfileUrlValidationPopup()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();

            base.OnAppearing();

            // This subscription is paired with the removal in OnDisappearing, so repeated
            // appearances do not stack handlers.
            _viewModel.ScrollToTop += ScrollToTop;
            await UrlEntry.FocusElement();
        }

        protected override void OnDisappearing()
        {
            _viewModel?.ScrollToTop -= ScrollToTop;

            base.OnDisappearing();
        }

        private void ScrollToTop(object sender, EventArgs e)
        {
            // Jumps to the top of errorView without animation; the returned task is not awaited.
            scrollView.ScrollToAsync(errorView, ScrollToPosition.Start, false);
        }

        private void OnUrlFocused(object sender, FocusEventArgs e)
        {
            ((Entry)sender).CursorPosition = 8;
        }

        private void OnUrlCompleted(object sender, EventArgs e)
        {
            _viewModel?.CheckUrlCommand.Run();
        }
    }
}

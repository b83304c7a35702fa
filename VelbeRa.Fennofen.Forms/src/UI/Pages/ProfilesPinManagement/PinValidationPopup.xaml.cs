/*
 * Pin-entry popup that focuses the PIN field when shown and scrolls the error view into sight
 * whenever its view model raises ScrollToTop.
 */
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinValidationPopup : BasePopup
    {
        private PinValidationViewModel _viewModel => BindingContext as PinValidationViewModel;

        public PinValidationPopup()
        {
            InitializeComponent ();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing so each showing holds one subscription.
            _viewModel.ScrollToTop += ScrollToTop;
            await PinEntry.FocusElement();
        }

        protected override void OnDisappearing()
        {
            _viewModel?.ScrollToTop -= ScrollToTop;
            base.OnDisappearing();
        }

        private void ScrollToTop(object sender, System.EventArgs e)
        {
            // Brings errorView to the top of scrollView; the returned task is not awaited.
            scrollView.ScrollToAsync(errorView, Xamarin.Forms.ScrollToPosition.Start, default);
        }
    }
}

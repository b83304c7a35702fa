/*
 * Shows a login and password popup for a profile and leaves the sign-in itself to its view model.
 * While visible it listens to the view model's ScrollToTop event and drops the listener when it
 * disappears. On appearing it focuses the login field if the forms view is shown and goes full
 * size if the SAML view is shown. Pressing return moves from login to password, then
 * authenticates.
 */
using System;
using Rg.Plugins.Popup.Services;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.Services;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualProfileAuthenticationPopup : BasePopup
    {
        /// <summary>
        /// Read from BindingContext on each access, so it is null until the context is set.
        /// </summary>
        private ManualProfileAuthenticationViewModel _viewModel => BindingContext as ManualProfileAuthenticationViewModel;
        protected override async void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();

            base.OnAppearing();

            // Undone in OnDisappearing, so repeated showings never stack handlers.
            _viewModel?.ScrollToTop += ScrollToTop;

            if (_viewModel != null)
            {
                if (_viewModel.ShouldShowFormsView)
                {
                    await LoginEntry.FocusElement();
                }

                FullSize = _viewModel.ShouldShowSamlView;
            }
        }
        protected override void OnDisappearing()
        {
            _viewModel?.ScrollToTop -= ScrollToTop;

            base.OnDisappearing();

        }

        private void ScrollToTop(object sender, EventArgs e)
        {
            // Jumps without animation so the top of errorView sits at the start of the scroll
            // view.
            scrollView.ScrollToAsync(errorView,ScrollToPosition.Start, false);
        }

        public ManualProfileAuthenticationPopup()
        {
            InitializeComponent();
        }

        void OnLoginCompleted(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }

        void OnPasswordCompleted(object sender, EventArgs e)
        {
            // Both fields must be non-empty; otherwise completing the password does nothing.
            if (string.IsNullOrEmpty(LoginEntry.Text) || string.IsNullOrEmpty(PasswordEntry.Text))
                return;

            _viewModel?.AuthenticateProfileCommand.Run();
        }
    }
}

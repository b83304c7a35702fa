/*
 * Shows a popup that takes a proxy login and password and hands them to the view model set as its
 * binding context. Completing the login field moves focus to the password field, and completing
 * the password can start authentication.
 */
using System;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.Proxy
{
    public partial class ProxyAuthenticationPopup : BasePopup<ProxyAuthenticationResult>
    {
        /// <summary>
        /// Null when the binding context is unset or of another type, so callers use a
        /// null-conditional call.
        /// </summary>
        private ProxyAuthenticationViewModel ViewModelInstance => BindingContext as ProxyAuthenticationViewModel;

        public ProxyAuthenticationPopup()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, Common.PersistentAppContext.EnableDebugRainbow);
            DependencyService.Get<Services.IStatusBarStyleManager>()?.SetTheme();
            base.OnAppearing();
        }

        private void OnLoginCompleted(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }

        private void OnPasswordCompleted(object sender, EventArgs e)
        {
            // Authentication starts only when both fields hold text; otherwise completing the
            // password does nothing.
            if (!string.IsNullOrEmpty(LoginEntry.Text) && !string.IsNullOrEmpty(PasswordEntry.Text))
            {
                ViewModelInstance?.AuthenticateCommand.Run();
            }
        }
    }
}

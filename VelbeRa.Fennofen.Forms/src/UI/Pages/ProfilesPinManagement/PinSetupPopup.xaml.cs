/*
 * Collects a PIN twice in a popup. Handlers are attached to the bound view model on appearing:
 * when it reports the first PIN complete, focus moves to the repeat entry, and its scroll-to-top
 * request brings the error view into sight. The popup and each non-null binding context are
 * registered with the reference counter.
 */
using System;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement
{
    public partial class PinSetupPopup : BasePopup
    {
        /// <summary>
        /// Null when the binding context is not a PinSetupViewModel, so the context must be set
        /// before the popup appears.
        /// </summary>
        private PinSetupViewModel _viewModel => BindingContext as PinSetupViewModel;

        public PinSetupPopup()
        {
            InitializeComponent();
            // Track useless instances
            ReferenceCounter.Add(this);
        }

        protected override async void OnAppearing()
        {
            Xamarin.Forms.DebugRainbows.DebugRainbow.SetIsDebug(this, Common.PersistentAppContext.EnableDebugRainbow);
            base.OnAppearing();
            _viewModel.OnPinCompleted += OnPinEntryCompleted;
            _viewModel.ScrollToTop += ScrollToTop;
            await PinEntry.FocusElement();
        }

        protected override void OnDisappearing()
        {
            _viewModel?.ScrollToTop -= ScrollToTop;
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Track useless instances
            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }

        private void OnPinEntryCompleted(object sender, EventArgs e)
        {
            RepeatPinEntry.Focus();
        }

        private void ScrollToTop(object sender, EventArgs e)
        {
            // Scrolls without animation so the error view sits at the top of the scroll area.
            scrollView.ScrollToAsync(errorView, ScrollToPosition.Start, false);
        }

        private void OnPinCompleted(object sender, EventArgs e)
        {
            RepeatPinEntry.Focus();
        }
    }
}

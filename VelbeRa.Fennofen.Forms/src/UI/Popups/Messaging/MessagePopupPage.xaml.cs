/*
 * Shows a message popup that closes itself 2.5 seconds after appearing, or sooner when Close is
 * called. The slide-in differs by platform: on Android the popup plugin's move animation runs, iOS
 * translates the content by hand on appearing, and UWP does so on each size allocation. Close
 * stops the timer, slides the content off the top, removes the page from the popup stack and then
 * completes TaskSource if one is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.Messaging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePopupPage : PopupPage
    {
        /// <summary>
        /// Timer callbacks arrive on a thread-pool thread; OnTimerElapse hands the close to the
        /// main thread. Set in OnAppearing, so it stays null until the page has appeared.
        /// </summary>
        public Timer _timer;

        public TaskCompletionSource<bool>  TaskSource { get; private set; }

        public MessagePopupPage ()
        {
            InitializeComponent();
            // Background taps never dismiss the popup; they pass through to the page beneath.
            CloseWhenBackgroundIsClicked = false;
            BackgroundInputTransparent = true;
            IsAnimationEnabled = false;

            // Only Android uses the plugin animation; the other platforms animate the content
            // themselves.
            if (Device.RuntimePlatform == Device.Android)
            {
                IsAnimationEnabled = true;
                var animation = new MoveAnimation
                {
                    DurationIn = 500,
                    DurationOut = 500,
                    EasingIn = Easing.CubicOut,
                    EasingOut = Easing.CubicIn,
                    PositionIn = MoveAnimationOptions.Top,
                    PositionOut = MoveAnimationOptions.Top,
                };
                Animation = animation;
            }
        }
        
        public async Task Close()
        {
            if (_timer != null)
            {
                // Unhooking first keeps a later tick from calling Close a second time.
                _timer.Elapsed -= this.OnTimerElapse;
                _timer.Stop();
            }

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any(p => p is MessagePopupPage))
            {
                try
                {
                    // Slides up by the page height over 500 ms; an exception from the animation or
                    // the removal is swallowed, so TaskSource is still completed.
                    await Content.TranslateTo(0, -this.Height, 500, Easing.CubicIn);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                }
                catch
                {
                }
            }

            TaskSource?.TrySetResult(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // System.Timers.Timer repeats by default, so each tick would call Close until the
            // handler is unhooked.
            _timer = new Timer(2500);
            _timer.Elapsed += this.OnTimerElapse;
            _timer.Start();

            if (Device.RuntimePlatform == Device.iOS)
            {
                RunAppearingAnimation();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _timer.Elapsed -= this.OnTimerElapse;
            _timer.Stop();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == Device.UWP)
            {
                RunAppearingAnimation();
            }
        }

        private void RunAppearingAnimation()
        {
            // Starts one content height above its resting place, then slides down to zero without
            // awaiting.
            Content.TranslationY = -Content.Height;
            Content.TranslateTo(0, 0, 500, Easing.CubicOut);
        }

        private void OnTimerElapse(object sender, EventArgs eventArgs)
        {
            // Close changes UI, so it is queued onto the main thread.
            Device.BeginInvokeOnMainThread(async () => await Close());
        }
    }
}

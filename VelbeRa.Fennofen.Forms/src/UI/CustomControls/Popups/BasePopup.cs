/*
 * Base popup page that animates its content in and out and tries to close on a background tap or
 * back press. When a child is added, the content is hidden and moved 50 units down; once its size
 * has been stable for PopupAnimationDelay ms it fades in while sliding back up. On disappearing it
 * fades to half opacity while sliding down again. Width, alignment and margins follow page size
 * and FullSize, and the generic subclass exposes the close outcome as an awaitable result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    public class BasePopup : PopupPage, IFennofenPopup
    {
        public bool FullSize
        {
            get => (bool) GetValue(FullSizeProperty);
            set => SetValue(FullSizeProperty, value);
        }

        public double TopMargin { get; set; }

        protected BasePopupViewModel ViewModel { get; set; }

        public int PopupAnimationDelay
        {
            get => (int) GetValue(PopupAnimationDelayProperty);
            set => SetValue(PopupAnimationDelayProperty, value);
        }

        public BasePopup()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            SetDefaults();

            ChildAdded += BaseDialogPopup_ChildAdded;
        }

        private void BaseDialogPopup_ChildAdded(object sender, ElementEventArgs e)
        {
            // Acts on the page's Content rather than the added element: opacity 0 and a 250 ms
            // slide to 50 units down, the start point of the entrance animation.
            Content.Opacity = 0;
            Content.TranslateTo(0, 50, 250);
            Content.SizeChanged += Content_SizeChanged;
        }

        private CancellationTokenSource _cts = new CancellationTokenSource();
        private bool _isTokenDisposed;

        /// <summary>
        /// Each size change cancels the pending delay and restarts it, so the entrance plays only
        /// after the size has stayed unchanged for PopupAnimationDelay ms.
        /// </summary>
        private void Content_SizeChanged(object sender, EventArgs e)
        {
            if (!_isTokenDisposed)
            {
                _cts?.Cancel();
            }

            _cts = new CancellationTokenSource();
            _isTokenDisposed = false;

            Task.Delay(PopupAnimationDelay, _cts.Token).ContinueWith(async task =>
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        // Fade and slide run together for 250 ms each; the token source is
                        // disposed only after both finish.
                        await Task.WhenAll(Content.FadeTo(1, 250), Content.TranslateTo(0, 0, 250));
                        _cts.Dispose();
                        _isTokenDisposed = true;
                    }
                }
            );
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
            await Task.WhenAll(Content.FadeTo(0.5, 250), Content.TranslateTo(0, 50, 250));
        }

        protected override void OnBindingContextChanged()
        {
            ViewModel = BindingContext as BasePopupViewModel;
            
            base.OnBindingContextChanged();
        }
        
        public void SetDefaults()
        {
            BackgroundColor = Color.Black.MultiplyAlpha(0.7);
            HasSystemPadding = true;
            SystemPaddingSides = PaddingSide.All;
            // TopMargin defaults to 50 here, unlike the dialog popup, where it starts at 0; the
            // backdrop is 70% opaque black.
            TopMargin = 50;
        }
        
        protected override void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);

            FennofenBasePopup_SizeChanged(this, null);

            base.OnAppearing();
            SizeChanged += FennofenBasePopup_SizeChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= FennofenBasePopup_SizeChanged;
        }

        protected override bool OnBackgroundClicked()
        {
            // A background tap closes the popup only if OnClosePopup succeeds, so failed
            // validation keeps it open.
            return OnClosePopup();
        }

        protected override bool OnBackButtonPressed()
        {
            // The close outcome is inverted here, unlike the background-tap handler.
            return !OnClosePopup();
        }

        public static readonly BindableProperty FullSizeProperty =
            BindableProperty.Create(nameof(FullSize), typeof(bool), typeof(BasePopup), false, BindingMode.TwoWay, propertyChanged: OnFullSizeChanged);

        private static void OnFullSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as BasePopup)?.FennofenBasePopup_SizeChanged(bindable, null);
        }

        public static readonly BindableProperty PopupAnimationDelayProperty =
            BindableProperty.Create(nameof(PopupAnimationDelay), typeof(int), typeof(BasePopup), 250, BindingMode.TwoWay);

        private void FennofenBasePopup_SizeChanged(object sender, EventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            Content.VerticalOptions = FullSize ? LayoutOptions.FillAndExpand : LayoutOptions.Center;
            Content.HorizontalOptions = LayoutOptions.Center;
            Content.WidthRequest = CalculatePopupWidth();
            // Page width 1000 without FullSize gives 1000/2/2-8 = 242 per side; under 800, or with
            // FullSize, the margin is 8.
            var sidePadding = FullSize ? 8 : Width < 800 ? 8 : Width / 2 / 2 - 8;
            Content.Margin = new Thickness(sidePadding, TopMargin, sidePadding, 0);
        }

        /// <summary>
        /// Uses 90% of the scaled screen width up to 520, 80% up to 780 and 70% beyond, and also
        /// sets MinimumWidthRequest to 300.
        /// </summary>
        public double CalculatePopupWidth()
        {
            MinimumWidthRequest = 300;

            var mainScreenWidth = Device.Info.ScaledScreenSize.Width;

            double width;

            if (mainScreenWidth <= 520)
            {
                width = mainScreenWidth * 0.9;
            }
            else if (mainScreenWidth <= 780)
            {
                width = mainScreenWidth * 0.8;
            }
            else
            {
                width = mainScreenWidth * 0.7;
            }
            
            return width;
        }

        public virtual bool OnClosePopup(bool setNullResult = true)
        {
            var validation = ValidateModel();
            if (!validation.IsValid)
            {
                ViewModel?.DialogService.ShowErrorAsync(validation.ErrorMessage, "");
                return false;
            }

            // The view model always receives true here; setNullResult only decides whether the
            // generic subclass completes its result with null.
            ViewModel?.PopupOnClosed(true);
            return true;
        }
        
        /// <summary>
        /// Virtual function to be implemented if validation is required before closing the popup
        /// </summary>
        public virtual ValidationResult ValidateModel()
        {
            ValidationResult result = new ValidationResult();
            
            return result;
        }

        public void FocusPopup()
        {
            Device.BeginInvokeOnMainThread(() => { Content.Focus(); });
        }
    }


    public class BasePopup<TResult> : BasePopup where TResult : class
    {
        /// <summary>
        /// Completes at most once: the first of SetResult or a null-setting close wins, and later
        /// calls are ignored.
        /// </summary>
        private readonly TaskCompletionSource<TResult> _tsc;

        public BasePopup()
        {
            _tsc = new TaskCompletionSource<TResult>();
        }

        public async Task<TResult> GetResult()
        {
            // Waits for that first completion; closing with setNullResult false and no SetResult
            // leaves the task pending.
            return await _tsc.Task;
        }

        public override bool OnClosePopup(bool setNullResult = true)
        {
            var closed = base.OnClosePopup(setNullResult);
            if (closed && setNullResult)
            {
                _tsc.TrySetResult(null);
            }

            return closed;
        }

        public void SetResult(TResult result)
        {
            _tsc.TrySetResult(result);
        }
    }
}

/*
 * Dialog-style popup pages that append a footer (by default one Cancel action) to their
 * StackLayout content, keep that content hidden until its size settles, and then fade it in.
 * Page-size and FullSize changes recompute the content's width, alignment and margins. Closing
 * goes through OnClosePopup, which runs the overridable ValidateModel check first. The generic
 * subclass turns a successful close, or an explicit SetResult, into the completion of the task
 * that GetResult awaits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LocalizationResources;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    public class BaseDialogPopup : PopupPage, IFennofenPopup
    {
        /// <summary>
        /// Set in OnBindingContextChanged; null when the context is not a BaseDialogPopupViewModel,
        /// and closing then skips every view model call.
        /// </summary>
        protected BaseDialogPopupViewModel ViewModel { get; set; }

        public bool FullSize
        {
            get => (bool) GetValue(FullSizeProperty);
            set => SetValue(FullSizeProperty, value);
        }

        public int PopupAnimationDelay
        {
            get => (int) GetValue(PopupAnimationDelayProperty);
            set => SetValue(PopupAnimationDelayProperty, value);
        }

        public double TopMargin { get; set; }
        /// <summary>
        /// Appended under the content when a StackLayout child is added, so it must be assigned
        /// before that; if still null then, the default Cancel footer is built.
        /// </summary>
        public View FooterActionsView { get; set; }

        public BaseDialogPopup()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            SetDefaults();

            ChildAdded += BaseDialogPopup_ChildAdded;
            CloseWhenBackgroundIsClicked = false;
        }

        private void BaseDialogPopup_ChildAdded(object sender, ElementEventArgs e)
        {
            // Only a StackLayout child gets the footer and fade-in; any other child is left
            // untouched.
            if (!(e.Element is StackLayout content)) return;

            // Content starts transparent until Content_SizeChanged fades it in; zero spacing keeps
            // the footer flush with the content above.
            content.Opacity = content.Spacing = 0;
            content.SizeChanged += Content_SizeChanged;

            if (FooterActionsView == null)
            {
                CreateDefaultDialogButtonsFooter(content);
            }

            content.Children.Add(FooterActionsView);
        }

        /// <summary>
        /// Source for the pending fade-in delay, replaced on every size change; _isTokenDisposed
        /// stops Cancel being called on a source the finished fade-in already disposed.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private bool _isTokenDisposed;

        /// <summary>
        /// Debounces the fade-in: each size change cancels the pending delay and starts a new one
        /// of PopupAnimationDelay ms. With the default 250 and changes arriving 100 ms apart, the
        /// 300 ms fade starts 250 ms after the last change. A cancelled delay ends as Canceled, so
        /// its continuation does nothing.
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
                        await (sender as StackLayout).FadeTo(1, 300, Xamarin.Forms.Easing.SinIn);
                        _cts.Dispose();
                        _isTokenDisposed = true;
                    }
                }
            );
        }

        /// <summary>
        /// Content placeholder for the default dialog footer with a Cancel action
        /// </summary>
        private void CreateDefaultDialogButtonsFooter(StackLayout parentStackLayout)
        {
            var actionsLayout = new StackLayout {Spacing = 0, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand};

            var pixelLine = new BoxView {HeightRequest = 1, StyleClass = new string[] {"bg-light"}, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand};

            var buttonsLayout = new StackLayout
            {
                Spacing = 10, HeightRequest = 36, 
                StyleClass = new string[] {"px-20", "py-8"}, 
                Orientation = StackOrientation.Horizontal, 
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var cancelButton = new TenLabel
            {
                HasHoverEffect = true, Text = AppResources.Cancel.ToUpper(),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StyleClass = new[] {"tab-title", "text-cadmium-red", "bg-transparent"}
            };
            
            // Tapping Cancel calls the overridable OnClosePopup with its default true, so
            // validation still runs and a generic popup's result becomes null.
            var tapCancel = new TapGestureRecognizer
            {
                Command = new VelbeRa.Controls.Mvvm.Commands.MvvmCommand(() =>
                {
                    OnClosePopup();
                }),
            };
            
            cancelButton.GestureRecognizers.Add(tapCancel);
            
            buttonsLayout.Children.Add(cancelButton);
            actionsLayout.Children.Add(pixelLine);
            actionsLayout.Children.Add(buttonsLayout);

            FooterActionsView = actionsLayout;
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(0.5, 250);
        }
        
        protected override void OnBindingContextChanged()
        {
            ViewModel = BindingContext as BaseDialogPopupViewModel;
            
            base.OnBindingContextChanged();
        }

        public void SetDefaults()
        {
            BackgroundColor = Color.Black.MultiplyAlpha(0.9);
            HasSystemPadding = true;
            SystemPaddingSides = PaddingSide.All;
        }

        protected override void OnAppearing()
        {
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);

            // Layout is applied immediately, then kept current through SizeChanged; OnDisappearing
            // removes the handler so a popup shown again does not subscribe twice.
            FennofenBaseDialogPopup_SizeChanged(this, null);

            base.OnAppearing();
            SizeChanged += FennofenBaseDialogPopup_SizeChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= FennofenBaseDialogPopup_SizeChanged;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        public static readonly BindableProperty FullSizeProperty =
            BindableProperty.Create(nameof(FullSize), typeof(bool), typeof(BaseDialogPopup), false, BindingMode.TwoWay, propertyChanged: OnFullSizeChanged);

        private static void OnFullSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as BaseDialogPopup)?.FennofenBaseDialogPopup_SizeChanged(bindable, null);
        }

        public static readonly BindableProperty PopupAnimationDelayProperty =
            BindableProperty.Create(nameof(PopupAnimationDelay), typeof(int), typeof(BasePopup), 250, BindingMode.TwoWay);

        /// <summary>
        /// Without FullSize the content is centred vertically and its side margin is 8 below a page
        /// width of 800, else a quarter of the width minus 8: width 1200 gives 1200/2/2-8 = 292 per
        /// side. FullSize fills vertically and always uses 8.
        /// </summary>
        private void FennofenBaseDialogPopup_SizeChanged(object sender, EventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            Content.VerticalOptions = FullSize ? LayoutOptions.FillAndExpand : LayoutOptions.Center;
            Content.HorizontalOptions = LayoutOptions.Center;
            Content.WidthRequest = CalculatePopupWidth();
            var sidePadding = FullSize ? 8 : Width < 800 ? 8 : Width / 2 / 2 - 8;
            Content.Margin = new Thickness(sidePadding, TopMargin, sidePadding, 0);
        }

        /// <summary>
        /// Also sets the page's MinimumWidthRequest to 300. Takes 90%, 80% or 70% of the scaled
        /// screen width for widths up to 520, up to 780, or above: 400 gives 360, 600 gives 480,
        /// 1000 gives 700.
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

        /// <summary>
        /// Returns false and leaves the dialog open when ValidateModel's result is not valid, after
        /// starting, without awaiting, an error display through the view model's dialog service. On
        /// success the view model is notified, with setNullResult passed through.
        /// </summary>
        public virtual bool OnClosePopup(bool setNullResult = true)
        {
            var validation = ValidateModel();
            if (!validation.IsValid)
            {
                ViewModel?.DialogService.ShowErrorAsync(validation.ErrorMessage, "");
                return false;
            }

            ViewModel?.PopupOnClosed(setNullResult);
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

    public class BaseDialogPopup<TResult> : BaseDialogPopup where TResult : class
    {
        private readonly TaskCompletionSource<TResult> _tsc;

        public BaseDialogPopup()
        {
            _tsc = new TaskCompletionSource<TResult>();
        }

        public async Task<TResult> GetResult()
        {
            // Completes only after SetResult, or after OnClosePopup closes the popup with setNullResult true.
            return await _tsc.Task;
        }

        public override bool OnClosePopup(bool setNullResult = true)
        {
            var closed = base.OnClosePopup(setNullResult);

            if (closed && setNullResult)
            {
                // TrySetResult does nothing if SetResult already supplied a value, so the first
                // result wins and GetResult never sees a later null.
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

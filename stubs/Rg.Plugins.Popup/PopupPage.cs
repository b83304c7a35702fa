// Stands in for Rg.Plugins.Popup's PopupPage, its enums and animations: a ContentPage shown over
// the app on the popup stack, with the padding, background and animation settings the app sets.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    [Flags]
    public enum PaddingSide { Left = 1, Top = 2, Right = 4, Bottom = 8, All = Left | Top | Right | Bottom }

    public enum MoveAnimationOptions { Center, Left, Top, Right, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }

    /// <summary>Slides the content in from a side and back out to a side.</summary>
    public class MoveAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 300;
        public uint DurationOut { get; set; } = 300;
        public Easing EasingIn { get; set; } = Easing.SinOut;
        public Easing EasingOut { get; set; } = Easing.SinIn;
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;

        public void Preparing(View content, PopupPage page)
        {
            if (content != null) content.Opacity = 0;
        }

        public void Disposing(View content, PopupPage page)
        {
            if (content == null) return;
            content.TranslationX = content.TranslationY = 0;
            content.Opacity = 1;
        }

        public async Task Appearing(View content, PopupPage page)
        {
            if (content == null) return;
            var (x, y) = Offset(PositionIn, page);
            content.TranslationX = x;
            content.TranslationY = y;
            content.Opacity = 1;
            await content.TranslateTo(0, 0, DurationIn, EasingIn);
        }

        public Task Disappearing(View content, PopupPage page)
        {
            if (content == null) return Task.CompletedTask;
            var (x, y) = Offset(PositionOut, page);
            return content.TranslateTo(x, y, DurationOut, EasingOut);
        }

        private static (double, double) Offset(MoveAnimationOptions position, Page page)
        {
            double w = Math.Max(page.Width, 0), h = Math.Max(page.Height, 0);
            switch (position)
            {
                case MoveAnimationOptions.Left: return (-w, 0);
                case MoveAnimationOptions.Right: return (w, 0);
                case MoveAnimationOptions.Top: return (0, -h);
                case MoveAnimationOptions.Bottom: return (0, h);
                default: return (0, 0);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty IsAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty SystemPaddingSidesProperty =
            BindableProperty.Create(nameof(SystemPaddingSides), typeof(PaddingSide), typeof(PopupPage), PaddingSide.All);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty =
            BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public PaddingSide SystemPaddingSides { get => (PaddingSide)GetValue(SystemPaddingSidesProperty); set => SetValue(SystemPaddingSidesProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }

        /// <summary>
        /// In this stub Animation starts out null, so a popup animates only after an animation is
        /// assigned; Rg.Plugins.Popup gives every PopupPage a ScaleAnimation by default.
        /// </summary>
        public PopupPage()
        {
            BackgroundColor = Color.FromHex("#80000000");
        }

        /// <summary>The animation run on push and pop; none when null.</summary>
        public IPopupAnimation Animation { get; set; }

        public event EventHandler BackgroundClicked;

        internal void PreparingAnimation() { if (IsAnimationEnabled) Animation?.Preparing(Content, this); }
        internal void DisposingAnimation() { if (IsAnimationEnabled) Animation?.Disposing(Content, this); }

        internal async Task AppearingAnimation()
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
            if (IsAnimationEnabled && Animation != null) await Animation.Appearing(Content, this);
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task DisappearingAnimation()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
            if (IsAnimationEnabled && Animation != null) await Animation.Disappearing(Content, this);
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync();
        }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        /// <summary>Decides whether a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>A tap outside the content, as the platform reports it: closes the popup when
        /// <see cref="OnBackgroundClicked"/> says so.</summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>The popup keeps the back press from the page beneath unless it handles it
        /// itself; returning false lets the popup close.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

/*
 * Adds a disabled text colour and a loading state to Button. When IsEnabled changes, TextColor
 * switches between DisabledTextColor and the last enabled colour, which the button remembers.
 * IsLoading changes only InputTransparent and Opacity, never IsEnabled, so loading does not apply
 * the disabled colour.
 */
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// The app's button: shows DisabledTextColor while disabled, and while IsLoading it is dimmed
    /// and ignores taps.
    /// </summary>
    public class TenButton : Button
    {
        /// <summary>
        /// The text colour last seen while enabled, restored when the button is enabled again.
        /// </summary>
        private Color _enabledTextColor = Color.Default;
        /// <summary>
        /// True while ApplyTextColor is assigning TextColor; a nested call during that time returns
        /// at once.
        /// </summary>
        private bool _applyingColor;

        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(TenButton), Color.Default,
            propertyChanged: (b, o, n) => ((TenButton)b).ApplyTextColor());

        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(TenButton), false,
            propertyChanged: (b, o, n) => ((TenButton)b).ApplyLoading((bool)n));

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only IsEnabled changes trigger a colour swap here; DisabledTextColor changes go
            // through its own callback.
            if (propertyName == IsEnabledProperty.PropertyName)
                ApplyTextColor();
        }

        private void ApplyLoading(bool isLoading)
        {
            InputTransparent = isLoading;
            // A loading button is half transparent and lets taps pass through, but it stays
            // enabled.
            Opacity = isLoading ? 0.5 : 1;
        }

        private void ApplyTextColor()
        {
            // Leaving DisabledTextColor at Color.Default turns the swap off, so TextColor is never
            // touched.
            if (_applyingColor || DisabledTextColor == Color.Default)
                return;

            _applyingColor = true;
            if (IsEnabled)
            {
                // The saved colour is restored only if TextColor still shows the disabled colour.
                // A colour set by the caller while disabled is kept.
                if (TextColor == DisabledTextColor)
                    TextColor = _enabledTextColor;
            }
            else
            {
                // Saving only a non-disabled colour means a second disable cannot overwrite the
                // saved colour with the disabled one.
                if (TextColor != DisabledTextColor)
                    _enabledTextColor = TextColor;
                TextColor = DisabledTextColor;
            }
            _applyingColor = false;
        }
    }
}

using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// The app's text field: an Entry with a text colour for the disabled state, a settable
    /// IsFocused that focuses or unfocuses it, and FocusElement for focusing once it is shown.
    /// </summary>
    public class TenEntry : Entry, ITextEntry
    {
        private Color _enabledTextColor = Color.Default;

        public static readonly BindableProperty DisableTextColorProperty = BindableProperty.Create(nameof(DisableTextColor), typeof(Color), typeof(TenEntry), Color.Default,
            propertyChanged: (b, o, n) => ((TenEntry)b).ApplyTextColor());

        public new static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(TenEntry), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TenEntry)b).ApplyFocus((bool)n));

        public TenEntry()
        {
            Focused += (s, e) => IsFocused = true;
            Unfocused += (s, e) => IsFocused = false;
        }

        public Color DisableTextColor
        {
            get => (Color)GetValue(DisableTextColorProperty);
            set => SetValue(DisableTextColorProperty, value);
        }

        public new bool IsFocused
        {
            get => (bool)GetValue(IsFocusedProperty);
            set => SetValue(IsFocusedProperty, value);
        }

        /// <summary>Focuses the field after the page or popup holding it has been drawn.</summary>
        public async Task FocusElement()
        {
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(() => Focus());
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                ApplyTextColor();
        }

        private bool _applyingColor;

        private void ApplyTextColor()
        {
            if (_applyingColor || DisableTextColor == Color.Default)
                return;

            _applyingColor = true;
            if (IsEnabled)
            {
                if (TextColor == DisableTextColor)
                    TextColor = _enabledTextColor;
            }
            else
            {
                if (TextColor != DisableTextColor)
                    _enabledTextColor = TextColor;
                TextColor = DisableTextColor;
            }
            _applyingColor = false;
        }

        private void ApplyFocus(bool focus)
        {
            if (focus && !base.IsFocused)
                Focus();
            else if (!focus && base.IsFocused)
                Unfocus();
        }
    }

    /// <summary>A TenEntry for digits (PIN codes).</summary>
    public class NumericEntry : TenEntry
    {
        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
        }
    }

    /// <summary>The app's multi-line text field.</summary>
    public class TenEditor : Editor
    {
    }
}

using System;
using VelbeRa.Controls.Localization;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// A date field that may be empty: shows NullableDate in DateFormat (or the placeholder), a
    /// tap opens the date picker, and the clear button (ClearCaption) empties it.
    /// </summary>
    public class Date : PickerFieldControl
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(Date), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Date)b).OnFieldStateChanged());

        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(nameof(DateFormat), typeof(string), typeof(Date), "d",
            propertyChanged: (b, o, n) => ((Date)b).OnFieldStateChanged());

        private readonly DatePicker _picker = new DatePicker();

        public Date()
        {
            _picker.DateSelected += (s, e) => NullableDate = e.NewDate;
            SetPicker(_picker, () => NullableDate = null);
        }

        public DateTime? NullableDate { get => (DateTime?)GetValue(NullableDateProperty); set => SetValue(NullableDateProperty, value); }
        public string DateFormat { get => (string)GetValue(DateFormatProperty); set => SetValue(DateFormatProperty, value); }

        /// <summary>The date in DateFormat; null without a date.</summary>
        protected override string ValueText => NullableDate?.ToString(string.IsNullOrEmpty(DateFormat) ? "d" : DateFormat, TranslateManager.GetLocaleCultureInfo());

        protected override void ShowValueInPicker() => _picker.Date = NullableDate ?? DateTime.Today;
    }

    /// <summary>
    /// Base of Date and Time: the value as text over a hidden picker, with a clear button
    /// (ClearCaption); a tap, or IsFocused, opens the picker when the field is editable.
    /// </summary>
    public abstract class PickerFieldControl : FieldControl
    {
        public static readonly BindableProperty OkCaptionProperty = BindableProperty.Create(nameof(OkCaption), typeof(string), typeof(PickerFieldControl), "OK");

        public static readonly BindableProperty ClearCaptionProperty = BindableProperty.Create(nameof(ClearCaption), typeof(string), typeof(PickerFieldControl), "Clear",
            propertyChanged: (b, o, n) => ((PickerFieldControl)b).OnFieldStateChanged());

        public static readonly BindableProperty IsPlaceholderVisibleProperty = BindableProperty.Create(nameof(IsPlaceholderVisible), typeof(bool), typeof(PickerFieldControl), true,
            propertyChanged: (b, o, n) => ((PickerFieldControl)b).OnFieldStateChanged());

        public static readonly BindableProperty IsFieldClickedProperty = BindableProperty.Create(nameof(IsFieldClicked), typeof(bool), typeof(PickerFieldControl), false, BindingMode.TwoWay);

        private PickerField _field;

        /// <summary>Caption of the picker's confirm button.</summary>
        public string OkCaption { get => (string)GetValue(OkCaptionProperty); set => SetValue(OkCaptionProperty, value); }
        public string ClearCaption { get => (string)GetValue(ClearCaptionProperty); set => SetValue(ClearCaptionProperty, value); }
        public bool IsPlaceholderVisible { get => (bool)GetValue(IsPlaceholderVisibleProperty); set => SetValue(IsPlaceholderVisibleProperty, value); }

        /// <summary>Set true when the user taps the field, so the card around it can tell a field tap from its own.</summary>
        public bool IsFieldClicked { get => (bool)GetValue(IsFieldClickedProperty); set => SetValue(IsFieldClickedProperty, value); }

        /// <summary>The text the field shows: its value, else the placeholder when it is visible.</summary>
        public string DisplayText => ValueText ?? (IsPlaceholderVisible ? Placeholder : string.Empty);

        /// <summary>The value as the field shows it; null when the field is empty.</summary>
        protected abstract string ValueText { get; }

        /// <summary>Puts the value (or a default) into the picker before it opens.</summary>
        protected abstract void ShowValueInPicker();

        /// <summary>Hides the picker under the value label and lays out the field; onClear empties the value.</summary>
        protected void SetPicker(View picker, Action onClear)
        {
            picker.Opacity = 0;
            picker.WidthRequest = 1;
            picker.HorizontalOptions = LayoutOptions.Start;
            _field = new PickerField(picker, OnTapped, onClear);
            Content = _field;
            TrackFocus(picker);
            OnFieldStateChanged();
        }

        protected override void OnFieldStateChanged()
        {
            var valueText = ValueText;
            _field?.Update(DisplayText, valueText == null, ClearCaption, valueText != null && IsEditable);
        }

        protected override void OnIsFocusedChanged(bool isFocused)
        {
            if (isFocused && IsEditable && !_field.Picker.IsFocused)
                OpenPicker();
        }

        private void OnTapped()
        {
            IsFieldClicked = true;
            if (IsEditable)
                OpenPicker();
        }

        private void OpenPicker()
        {
            ShowValueInPicker();
            _field.Picker.Focus();
        }
    }

    /// <summary>The look shared by Date and Time: a tappable value label over a hidden picker, and a clear button.</summary>
    internal class PickerField : StackLayout
    {
        private readonly Label _valueLabel = new Label { StyleClass = new[] { "paragraph", "text-black" }, VerticalTextAlignment = TextAlignment.Center };
        private readonly Label _clearLabel = new Label { StyleClass = new[] { "paragraph", "text-action" }, VerticalTextAlignment = TextAlignment.Center };

        public PickerField(View picker, Action onTapped, Action onClear)
        {
            Picker = picker;
            Orientation = StackOrientation.Horizontal;
            Spacing = 8;

            var frame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(8, 4),
                StyleClass = new[] { "tb-selector" },
                HorizontalOptions = LayoutOptions.Start,
                Content = new Grid { Children = { picker, _valueLabel } }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => onTapped();
            frame.GestureRecognizers.Add(tap);

            var clear = new TapGestureRecognizer();
            clear.Tapped += (s, e) => onClear();
            _clearLabel.GestureRecognizers.Add(clear);

            Children.Add(frame);
            Children.Add(_clearLabel);
        }

        public View Picker { get; }

        public void Update(string text, bool isPlaceholder, string clearCaption, bool canClear)
        {
            _valueLabel.Text = text;
            _valueLabel.Opacity = isPlaceholder ? 0.5 : 1;
            _clearLabel.Text = clearCaption;
            _clearLabel.IsVisible = canClear;
        }
    }
}

using System;
using VelbeRa.Controls.Localization;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// A time field that may be empty: shows NullableTime in TimeFormat (or the placeholder), a
    /// tap (or IsSelected) opens the time picker, and the clear button empties it.
    /// </summary>
    public class Time : FieldControl
    {
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(Time), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty TimeFormatProperty = BindableProperty.Create(nameof(TimeFormat), typeof(string), typeof(Time), "t",
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty OkCaptionProperty = BindableProperty.Create(nameof(OkCaption), typeof(string), typeof(Time), "OK");

        public static readonly BindableProperty ClearCaptionProperty = BindableProperty.Create(nameof(ClearCaption), typeof(string), typeof(Time), "Clear",
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty IsPlaceholderVisibleProperty = BindableProperty.Create(nameof(IsPlaceholderVisible), typeof(bool), typeof(Time), true,
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty IsFieldClickedProperty = BindableProperty.Create(nameof(IsFieldClicked), typeof(bool), typeof(Time), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(Time), false,
            propertyChanged: (b, o, n) => ((Time)b).OnIsFocusedChanged((bool)n));

        private readonly PickerField _field;

        public Time()
        {
            var picker = new TimePicker { Opacity = 0, WidthRequest = 1, HorizontalOptions = LayoutOptions.Start };
            picker.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName && _field != null && ((TimePicker)s).IsFocused)
                    NullableTime = ((TimePicker)s).Time;
            };
            _field = new PickerField(picker, OnTapped, () => NullableTime = null);
            Content = _field;
            TrackFocus(picker);
            OnFieldStateChanged();
        }

        public TimeSpan? NullableTime { get => (TimeSpan?)GetValue(NullableTimeProperty); set => SetValue(NullableTimeProperty, value); }
        public string TimeFormat { get => (string)GetValue(TimeFormatProperty); set => SetValue(TimeFormatProperty, value); }

        /// <summary>Caption of the picker's confirm button.</summary>
        public string OkCaption { get => (string)GetValue(OkCaptionProperty); set => SetValue(OkCaptionProperty, value); }
        public string ClearCaption { get => (string)GetValue(ClearCaptionProperty); set => SetValue(ClearCaptionProperty, value); }
        public bool IsPlaceholderVisible { get => (bool)GetValue(IsPlaceholderVisibleProperty); set => SetValue(IsPlaceholderVisibleProperty, value); }
        public bool IsFieldClicked { get => (bool)GetValue(IsFieldClickedProperty); set => SetValue(IsFieldClickedProperty, value); }

        /// <summary>The field is the selected one of its list: opens the picker like IsFocused.</summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>The text the field shows: the time in TimeFormat (a date/time pattern), else the placeholder when it is visible.</summary>
        public string DisplayText => NullableTime.HasValue
            ? DateTime.Today.Add(NullableTime.Value).ToString(string.IsNullOrEmpty(TimeFormat) ? "t" : TimeFormat, TranslateManager.GetLocaleCultureInfo())
            : IsPlaceholderVisible ? Placeholder : string.Empty;

        protected override void OnFieldStateChanged()
        {
            _field?.Update(DisplayText, !NullableTime.HasValue, ClearCaption, NullableTime.HasValue && IsEditable);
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
            ((TimePicker)_field.Picker).Time = NullableTime ?? DateTime.Now.TimeOfDay;
            _field.Picker.Focus();
        }
    }
}

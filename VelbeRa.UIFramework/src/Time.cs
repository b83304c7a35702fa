using System;
using VelbeRa.Controls.Localization;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// A time field that may be empty: shows NullableTime in TimeFormat (or the placeholder), a
    /// tap (or IsSelected) opens the time picker, and the clear button empties it.
    /// </summary>
    public class Time : PickerFieldControl
    {
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(Time), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty TimeFormatProperty = BindableProperty.Create(nameof(TimeFormat), typeof(string), typeof(Time), "t",
            propertyChanged: (b, o, n) => ((Time)b).OnFieldStateChanged());

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(Time), false,
            propertyChanged: (b, o, n) => ((Time)b).OnIsFocusedChanged((bool)n));

        private readonly TimePicker _picker = new TimePicker();

        public Time()
        {
            SetPicker(_picker, () => NullableTime = null);
            _picker.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName && _picker.IsFocused)
                    NullableTime = _picker.Time;
            };
        }

        public TimeSpan? NullableTime { get => (TimeSpan?)GetValue(NullableTimeProperty); set => SetValue(NullableTimeProperty, value); }
        public string TimeFormat { get => (string)GetValue(TimeFormatProperty); set => SetValue(TimeFormatProperty, value); }

        /// <summary>The field is the selected one of its list: opens the picker like IsFocused.</summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>The time in TimeFormat (a date/time pattern); null without a time.</summary>
        protected override string ValueText => NullableTime.HasValue
            ? DateTime.Today.Add(NullableTime.Value).ToString(string.IsNullOrEmpty(TimeFormat) ? "t" : TimeFormat, TranslateManager.GetLocaleCultureInfo())
            : null;

        protected override void ShowValueInPicker() => _picker.Time = NullableTime ?? DateTime.Now.TimeOfDay;
    }
}

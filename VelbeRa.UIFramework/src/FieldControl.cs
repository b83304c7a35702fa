using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// Base of the input fields: a placeholder, a read-only state, and an IsFocused that can be
    /// bound both ways (setting it true focuses or opens the field; the field reports its focus
    /// back).
    /// </summary>
    public abstract class FieldControl : ContentView
    {
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FieldControl), string.Empty,
            propertyChanged: (b, o, n) => ((FieldControl)b).OnFieldStateChanged());

        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(FieldControl), false,
            propertyChanged: (b, o, n) => ((FieldControl)b).OnFieldStateChanged());

        public new static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(FieldControl), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((FieldControl)b).OnIsFocusedChanged((bool)n));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public new bool IsFocused
        {
            get => (bool)GetValue(IsFocusedProperty);
            set => SetValue(IsFocusedProperty, value);
        }

        /// <summary>True when the user may change the value.</summary>
        protected bool IsEditable => IsEnabled && !IsReadOnly;

        /// <summary>Placeholder, read-only or enabled state changed: redraw.</summary>
        protected abstract void OnFieldStateChanged();

        /// <summary>IsFocused was set: focus (or open) the field when true and editable.</summary>
        protected abstract void OnIsFocusedChanged(bool isFocused);

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                OnFieldStateChanged();
        }

        /// <summary>Wires an inner input's focus to IsFocused.</summary>
        protected void TrackFocus(VisualElement input)
        {
            input.Focused += (s, e) => IsFocused = true;
            input.Unfocused += (s, e) => IsFocused = false;
        }
    }
}

using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers
{
    /// <summary>
    /// Base of the single- and multi-select field pickers: a tappable frame showing the chosen
    /// value or a placeholder. An empty read-only picker hides itself (HasValue false).
    /// </summary>
    public class BaseSelectPicker : ContentView
    {
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(BaseSelectPicker), false);

        public static readonly BindableProperty HasValueProperty =
            BindableProperty.Create(nameof(HasValue), typeof(bool), typeof(BaseSelectPicker), true);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(BaseSelectPicker), string.Empty);

        /// <summary>While true the picker is dimmed: its value is being loaded.</summary>
        public static readonly BindableProperty StartLoadingAnimationProperty =
            BindableProperty.Create(nameof(StartLoadingAnimation), typeof(bool), typeof(BaseSelectPicker), false,
                propertyChanged: (b, o, n) => ((BaseSelectPicker)b).Opacity = (bool)n ? 0.5 : 1);

        public bool StartLoadingAnimation
        {
            get => (bool)GetValue(StartLoadingAnimationProperty);
            set => SetValue(StartLoadingAnimationProperty, value);
        }

        /// <summary>False keeps a chosen value from being cleared: the field is then treated as required.</summary>
        public static readonly BindableProperty CanBeUncheckedProperty =
            BindableProperty.Create(nameof(CanBeUnchecked), typeof(bool), typeof(BaseSelectPicker), true,
                propertyChanged: (b, o, n) => ((BaseSelectPicker)b).ApplyCanBeUnchecked());

        public bool CanBeUnchecked
        {
            get => (bool)GetValue(CanBeUncheckedProperty);
            set => SetValue(CanBeUncheckedProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ApplyCanBeUnchecked();
        }

        private void ApplyCanBeUnchecked()
        {
            if (!CanBeUnchecked && BindingContext is VelbeRa.Fennofen.Core.Models.IProperty property)
                property.IsRequired = true;
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool HasValue
        {
            get => (bool)GetValue(HasValueProperty);
            set => SetValue(HasValueProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }
    }
}

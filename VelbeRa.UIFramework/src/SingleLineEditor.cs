/*
 * Joins a TenEntry, set to the search return key, and a scan button in one horizontal field
 * control kept in step both ways with the bindable Text. Each change of Text, whether typed or set
 * from a binding, is copied to the entry when it differs and then raised as TextChanged with the
 * old and new text. TextColor and IsScanButtonVisible both re-run OnFieldStateChanged. That method
 * copies placeholder, read-only state and colour to the entry, and shows the scan button only when
 * it is wanted and the field is editable.
 */
using System;
using VelbeRa.Controls;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// A single-line text field (search boxes) with an optional scan button: TextChanged
    /// follows the typing, ScanButtonClicked passes the inner entry as sender.
    /// </summary>
    public class SingleLineEditor : FieldControl, ITextEntry
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SingleLineEditor), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SingleLineEditor)b).OnTextChanged((string)o, (string)n));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SingleLineEditor), Color.Default,
            propertyChanged: (b, o, n) => ((SingleLineEditor)b).OnFieldStateChanged());

        /// <summary>
        /// Defaults to true, so editable fields show the scan button unless a page turns it off.
        /// </summary>
        public static readonly BindableProperty IsScanButtonVisibleProperty = BindableProperty.Create(nameof(IsScanButtonVisible), typeof(bool), typeof(SingleLineEditor), true,
            propertyChanged: (b, o, n) => ((SingleLineEditor)b).OnFieldStateChanged());

        private readonly TenEntry _entry;
        private readonly Button _scanButton;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler ScanButtonClicked;

        public SingleLineEditor()
        {
            _entry = new TenEntry { StyleClass = new[] { "paragraph" }, HorizontalOptions = LayoutOptions.FillAndExpand, ReturnType = ReturnType.Search };
            _entry.TextChanged += (s, e) => Text = e.NewTextValue;
            TrackFocus(_entry);

            _scanButton = ScanButton.Create();
            _scanButton.Clicked += (s, e) => ScanButtonClicked?.Invoke(_entry, e);

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { _entry, _scanButton } };
            OnFieldStateChanged();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsScanButtonVisible { get => (bool)GetValue(IsScanButtonVisibleProperty); set => SetValue(IsScanButtonVisibleProperty, value); }

        private void OnTextChanged(string oldText, string newText)
        {
            if (_entry != null && _entry.Text != newText)
                _entry.Text = newText;

            // Raised for changes set in code as well as typing; setting the value Text already has
            // raises nothing, since a bindable property's changed callback does not run for an
            // equal value.
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldText, newText));
        }

        protected override void OnFieldStateChanged()
        {
            if (_entry == null)
                return;

            _entry.Placeholder = Placeholder;
            _entry.IsReadOnly = IsReadOnly;
            _entry.TextColor = TextColor;
            // Both conditions must hold: a read-only or non-editable field hides the button even
            // when IsScanButtonVisible is true.
            _scanButton.IsVisible = IsScanButtonVisible && IsEditable;
        }

        protected override void OnIsFocusedChanged(bool isFocused)
        {
            if (isFocused && IsEditable && !((VisualElement)_entry).IsFocused)
                _entry.Focus();
        }
    }
}

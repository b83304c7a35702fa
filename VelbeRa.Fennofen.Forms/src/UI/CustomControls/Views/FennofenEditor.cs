/*
 * Wraps a Forms Editor and a scan button in a horizontal stack and mirrors the outer bindable
 * properties onto the inner controls. Values flow down through propertyChanged callbacks: text,
 * placeholder, read-only state, focus and line mode. The editor's TextChanged, Focused and
 * Unfocused events push values back up into the two-way Text and IsFocused properties. UpdateLines
 * runs once in the constructor because the multi-line default of true never fires its
 * propertyChanged callback.
 */
using System;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Views
{
    /// <summary>
    /// Text field with a barcode button. The button raises ScanButtonClicked with the inner editor
    /// as sender, so the scanned code can be written into it. Single-line unless
    /// IsMultiLineTextEnabled; IsFocused (two-way) follows and sets the keyboard focus.
    /// </summary>
    public class FennofenEditor : ContentView
    {
        /// <summary>
        /// Two-way so typing reaches the binding source. The loop from editor to Text and back ends
        /// because a bindable property set to its current value raises no propertyChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(FennofenEditor), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((FennofenEditor)b)._editor.Text = (string)n);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FennofenEditor), null,
                propertyChanged: (b, o, n) => ((FennofenEditor)b)._editor.Placeholder = (string)n);

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(FennofenEditor), false,
                propertyChanged: (b, o, n) => ((FennofenEditor)b).UpdateReadOnly());

        /// <summary>
        /// Hides VisualElement.IsFocused with a settable two-way property, so a view model can both
        /// read focus and request it.
        /// </summary>
        public static new readonly BindableProperty IsFocusedProperty =
            BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(FennofenEditor), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((FennofenEditor)b).UpdateFocus((bool)n));

        public static readonly BindableProperty IsMultiLineTextEnabledProperty =
            BindableProperty.Create(nameof(IsMultiLineTextEnabled), typeof(bool), typeof(FennofenEditor), true,
                propertyChanged: (b, o, n) => ((FennofenEditor)b).UpdateLines());

        private readonly Editor _editor = new Editor { HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Hidden while IsReadOnly is true; see UpdateReadOnly.
        /// </summary>
        private readonly Button _scanButton = new Button { Text = "\u2261", WidthRequest = 44, BackgroundColor = Color.Transparent, AutomationId = "AutomationId_ScanButton" };

        public event EventHandler ScanButtonClicked;

        public FennofenEditor()
        {
            _editor.TextChanged += (s, e) => Text = e.NewTextValue;
            _editor.Focused += (s, e) => IsFocused = true;
            _editor.Unfocused += (s, e) => IsFocused = false;
            _scanButton.Clicked += (s, e) => ScanButtonClicked?.Invoke(_editor, e);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _editor, _scanButton } };
            UpdateLines();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public new bool IsFocused { get => (bool)GetValue(IsFocusedProperty); set => SetValue(IsFocusedProperty, value); }
        public bool IsMultiLineTextEnabled { get => (bool)GetValue(IsMultiLineTextEnabledProperty); set => SetValue(IsMultiLineTextEnabledProperty, value); }

        private void UpdateReadOnly()
        {
            _editor.IsReadOnly = IsReadOnly;
            _scanButton.IsVisible = !IsReadOnly;
        }

        /// <summary>
        /// Calls Focus or Unfocus only when the editor's real state differs. Example: a binding
        /// sets true while the editor is unfocused, so Focus() runs. The editor's Focused event
        /// then sets IsFocused to true again, which is unchanged, and the chain stops there.
        /// </summary>
        private void UpdateFocus(bool focused)
        {
            if (focused && !_editor.IsFocused)
                _editor.Focus();
            else if (!focused && _editor.IsFocused)
                _editor.Unfocus();
        }

        /// <summary>
        /// Multi-line mode lets the editor grow with its text, and a HeightRequest of -1 leaves the
        /// height to layout. Single-line mode turns growth off and fixes the height at 40.
        /// </summary>
        private void UpdateLines()
        {
            _editor.AutoSize = IsMultiLineTextEnabled ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled;
            _editor.HeightRequest = IsMultiLineTextEnabled ? -1 : 40;
        }
    }
}

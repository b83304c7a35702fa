/*
 * Joins a Xamarin.Forms.Editor and a scan button in one horizontal field control, and keeps the
 * bindable Text and the inner editor's text in step both ways. Typing sets Text through the
 * editor's TextChanged hook. Setting Text copies the value into the editor only when it differs,
 * so each change makes one round and stops. Placeholder and read-only state from the base field
 * are pushed to the inner views in OnFieldStateChanged. Focus given to the control is passed on to
 * the inner editor.
 */
using System;
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>
    /// A multi-line text field with a scan button beside it: the button raises
    /// ScanButtonClicked with the inner Xamarin.Forms.Editor as sender, so a barcode reader can
    /// write the code into it (and so into Text).
    /// </summary>
    public class Editor : FieldControl
    {
        /// <summary>
        /// Two-way by default, so a plain binding gets the user's typing back without naming a
        /// mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Editor), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Editor)b).OnTextChanged((string)n));

        private readonly Xamarin.Forms.Editor _editor;
        private readonly Button _scanButton;

        public event EventHandler ScanButtonClicked;

        public Editor()
        {
            _editor = new Xamarin.Forms.Editor { AutoSize = EditorAutoSizeOption.TextChanges, StyleClass = new[] { "paragraph", "text-black" }, HorizontalOptions = LayoutOptions.FillAndExpand };
            _editor.TextChanged += (s, e) => Text = e.NewTextValue;
            TrackFocus(_editor);

            _scanButton = ScanButton.Create();
            _scanButton.Clicked += (s, e) => ScanButtonClicked?.Invoke(_editor, e);

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { _editor, _scanButton } };
            // Applies the current placeholder, read-only state and scan-button visibility now that
            // the inner views exist; any earlier call returned at the null check.
            OnFieldStateChanged();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        /// <summary>Presses the scan button.</summary>
        public void ScanClicked() => ScanButtonClicked?.Invoke(_editor, EventArgs.Empty);

        private void OnTextChanged(string text)
        {
            // The inequality check ends the loop: editor TextChanged sets Text, which comes back
            // here with the same value and writes nothing.
            if (_editor != null && _editor.Text != text)
                _editor.Text = text;
        }

        protected override void OnFieldStateChanged()
        {
            if (_editor == null)
                return;

            _editor.Placeholder = Placeholder;
            _editor.IsReadOnly = IsReadOnly;
            // The scan button is hidden whenever IsEditable is false.
            _scanButton.IsVisible = IsEditable;
        }

        protected override void OnIsFocusedChanged(bool isFocused)
        {
            // Focus is passed only to an editable field whose inner editor lacks it, so focus
            // coming from the editor itself does not call Focus again.
            if (isFocused && IsEditable && !_editor.IsFocused)
                _editor.Focus();
        }
    }

    /// <summary>The scan button of the text fields (a barcode glyph of the app's icon font).</summary>
    internal static class ScanButton
    {
        public const string Glyph = "\uF022";

        public static Button Create()
        {
            var button = new Button
            {
                Text = Glyph,
                BackgroundColor = Color.Transparent,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                StyleClass = new[] { "paragraph", "text-action" },
                AutomationId = "ScanButton"
            };
            // The icon font is applied only when the app's resources hold VelbeRaRegular as a
            // string; otherwise the button keeps its default font.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("VelbeRaRegular", out var font) && font is string fontFamily)
                button.FontFamily = fontFamily;
            return button;
        }
    }
}

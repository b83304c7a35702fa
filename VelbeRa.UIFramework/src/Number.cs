/*
 * A numeric field control: one Entry on the numeric keyboard whose text is kept in step both ways
 * with the two-way Text property, with an equality check stopping the echo. Placeholder and
 * read-only state come from the base field state, and focusing the control focuses the entry when
 * it is editable.
 */
using Xamarin.Forms;

namespace VelbeRa.UIFramework.Controls
{
    /// <summary>A numeric text field: Text (two-way) typed on the numeric keyboard.</summary>
    public class Number : FieldControl
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Number), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Number)b).OnTextChanged((string)n));

        private readonly Entry _entry;

        public Number()
        {
            // The numeric keyboard only shapes what is offered for typing; Text still takes any
            // string set through the property, and nothing here parses it.
            _entry = new Entry { Keyboard = Keyboard.Numeric, StyleClass = new[] { "paragraph", "text-black" }, HorizontalOptions = LayoutOptions.FillAndExpand };
            _entry.TextChanged += (s, e) => Text = e.NewTextValue;
            TrackFocus(_entry);
            Content = _entry;
            OnFieldStateChanged();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        private void OnTextChanged(string text)
        {
            if (_entry != null && _entry.Text != text)
                _entry.Text = text;
        }

        protected override void OnFieldStateChanged()
        {
            if (_entry == null)
                return;

            _entry.Placeholder = Placeholder;
            _entry.IsReadOnly = IsReadOnly;
        }

        protected override void OnIsFocusedChanged(bool isFocused)
        {
            if (isFocused && IsEditable && !_entry.IsFocused)
                _entry.Focus();
        }
    }
}

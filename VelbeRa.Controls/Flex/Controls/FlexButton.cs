/*
 * Builds a button from a Frame wrapping a centred Label and keeps both in step with the bindable
 * properties. Every visual property, and the read-only IsPressed, calls UpdateVisuals on change,
 * which copies text, font and colours onto the label and frame. A tap goes through OnClicked,
 * which sets IsPressed, raises Clicked, runs the command, and clears IsPressed about 150 ms later.
 * A highlight colour left at Color.Default means no highlight, so the normal colour stays while
 * the button is pressed.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls.Flex.Controls
{
    /// <summary>
    /// A styleable button made of a frame and a label: a tap raises Clicked and runs
    /// ClickedCommand with ClickedCommandParameter; while pressed it shows the highlight colours;
    /// while IsBusy it is dimmed and ignores taps.
    /// </summary>
    public class FlexButton : ContentView
    {
        public static readonly BindableProperty TextProperty = Visual(nameof(Text), typeof(string), null);
        public static readonly BindableProperty ForegroundColorProperty = Visual(nameof(ForegroundColor), typeof(Color), Color.Black);
        public static readonly BindableProperty NormalBackgroundColorProperty = Visual(nameof(NormalBackgroundColor), typeof(Color), Color.Transparent);
        public static readonly BindableProperty HighlightBackgroundColorProperty = Visual(nameof(HighlightBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Visual(nameof(BorderColor), typeof(Color), Color.Transparent);
        public static readonly BindableProperty HighlightBorderColorProperty = Visual(nameof(HighlightBorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Visual(nameof(BorderThickness), typeof(double), 0d);
        public static readonly BindableProperty CornerRadiusProperty = Visual(nameof(CornerRadius), typeof(double), 0d);
        public static readonly BindableProperty FontFamilyProperty = Visual(nameof(FontFamily), typeof(string), null);
        public static readonly BindableProperty FontSizeProperty = Visual(nameof(FontSize), typeof(double), 14d);
        public static readonly BindableProperty IsUnderlineProperty = Visual(nameof(IsUnderline), typeof(bool), false);
        public static readonly BindableProperty IsBusyProperty = Visual(nameof(IsBusy), typeof(bool), false);
        /// <summary>
        /// The command properties do not affect appearance, so they are created without the repaint
        /// callback.
        /// </summary>
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(FlexButton));
        public static readonly BindableProperty ClickedCommandParameterProperty = BindableProperty.Create(nameof(ClickedCommandParameter), typeof(object), typeof(FlexButton));

        /// <summary>
        /// Read-only: only the private setter, through this key, can change it. Styles and triggers
        /// can read IsPressed but not set it.
        /// </summary>
        private static readonly BindablePropertyKey IsPressedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsPressed), typeof(bool), typeof(FlexButton), false,
            propertyChanged: (b, o, n) => ((FlexButton)b).UpdateVisuals());

        /// <summary>True while the button is being pressed (style triggers react to it).</summary>
        public static readonly BindableProperty IsPressedProperty = IsPressedPropertyKey.BindableProperty;

        private readonly Frame _frame;
        private readonly Label _label;

        public event EventHandler Clicked;

        public FlexButton()
        {
            _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            _frame = new Frame { HasShadow = false, Padding = new Thickness(0), Content = _label };
            Content = _frame;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnClicked();
            GestureRecognizers.Add(tap);
            // Applies the default values once, because default values never raise propertyChanged.
            UpdateVisuals();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public Color NormalBackgroundColor { get => (Color)GetValue(NormalBackgroundColorProperty); set => SetValue(NormalBackgroundColorProperty, value); }
        public Color HighlightBackgroundColor { get => (Color)GetValue(HighlightBackgroundColorProperty); set => SetValue(HighlightBackgroundColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color HighlightBorderColor { get => (Color)GetValue(HighlightBorderColorProperty); set => SetValue(HighlightBorderColorProperty, value); }
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public bool IsUnderline { get => (bool)GetValue(IsUnderlineProperty); set => SetValue(IsUnderlineProperty, value); }
        public bool IsPressed { get => (bool)GetValue(IsPressedProperty); private set => SetValue(IsPressedPropertyKey, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }
        public object ClickedCommandParameter { get => GetValue(ClickedCommandParameterProperty); set => SetValue(ClickedCommandParameterProperty, value); }

        /// <summary>What a tap does: ignored while busy or disabled, else Clicked, then the command when it can execute.</summary>
        public async void OnClicked()
        {
            if (IsBusy || !IsEnabled)
                return;

            // IsPressed is set before the handlers run, so the highlight appears at once.
            IsPressed = true;
            Clicked?.Invoke(this, EventArgs.Empty);
            // Comparing with true treats a null command as "cannot execute", so a button without a
            // command only raises Clicked.
            if (ClickedCommand?.CanExecute(ClickedCommandParameter) == true)
                ClickedCommand.Execute(ClickedCommandParameter);

            // The pause keeps the highlight visible even for a quick tap, and IsPressed is then
            // cleared whatever the command did.
            await System.Threading.Tasks.Task.Delay(150);
            IsPressed = false;
        }

        /// <summary>
        /// Every property made here shares the repaint callback, so any change to text, colour,
        /// font, border, underline or busy state redraws the whole button.
        /// </summary>
        private static BindableProperty Visual(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(FlexButton), defaultValue, propertyChanged: (b, o, n) => ((FlexButton)b).UpdateVisuals());

        private void UpdateVisuals()
        {
            // Guards calls made before the constructor has built the frame and label.
            if (_frame == null)
                return;

            _label.Text = Text;
            _label.TextColor = ForegroundColor;
            _label.FontFamily = FontFamily;
            _label.FontSize = FontSize;
            _label.TextDecorations = IsUnderline ? TextDecorations.Underline : TextDecorations.None;
            // Example: pressed with HighlightBackgroundColor left at Color.Default, the frame
            // keeps NormalBackgroundColor. With it set to Gray, the frame turns Gray until
            // IsPressed clears.
            var highlight = IsPressed && HighlightBackgroundColor != Color.Default;
            _frame.BackgroundColor = highlight ? HighlightBackgroundColor : NormalBackgroundColor;
            // A border colour shows only when there is a thickness or a non-transparent
            // BorderColor; otherwise it is forced transparent. While pressed, HighlightBorderColor
            // replaces BorderColor unless it is left at Default.
            _frame.BorderColor = BorderThickness > 0 || BorderColor != Color.Transparent
                ? (IsPressed && HighlightBorderColor != Color.Default ? HighlightBorderColor : BorderColor)
                : Color.Transparent;
            // Frame.CornerRadius is a float, hence the cast from the double property.
            _frame.CornerRadius = (float)CornerRadius;
            // Busy dims the whole frame to half opacity; taps are refused in OnClicked, not here.
            _frame.Opacity = IsBusy ? 0.5 : 1;
        }
    }
}

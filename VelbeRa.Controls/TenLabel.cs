using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// The app's text view: a Label with letter spacing, a hover flag and a settable IsFocused
    /// (bound to the selection of the field it belongs to).
    /// </summary>
    public class TenLabel : Label
    {
        public static readonly BindableProperty LetterSpacingProperty = BindableProperty.Create(nameof(LetterSpacing), typeof(double), typeof(TenLabel), 0d,
            propertyChanged: (b, o, n) => ((TenLabel)b).CharacterSpacing = ToCharacterSpacing((double)n));

        public static readonly BindableProperty HasHoverEffectProperty = BindableProperty.Create(nameof(HasHoverEffect), typeof(bool), typeof(TenLabel), false);

        public new static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(TenLabel), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((VisualElement)b).Focus(); });

        public double LetterSpacing
        {
            get => (double)GetValue(LetterSpacingProperty);
            set => SetValue(LetterSpacingProperty, value);
        }

        /// <summary>Highlights the label under a pointer on platforms that have one.</summary>
        public bool HasHoverEffect
        {
            get => (bool)GetValue(HasHoverEffectProperty);
            set => SetValue(HasHoverEffectProperty, value);
        }

        public new bool IsFocused
        {
            get => (bool)GetValue(IsFocusedProperty);
            set => SetValue(IsFocusedProperty, value);
        }

        /// <summary>Letter spacing in units, or in hundredths of a unit when written as a whole number (65 = 0.65).</summary>
        public static double ToCharacterSpacing(double letterSpacing) => letterSpacing >= 1 ? letterSpacing / 100 : letterSpacing;

        /// <summary>Drops a width set earlier so the label measures its text again.</summary>
        public void ResetWidthRequest() => WidthRequest = -1;

        /// <summary>The size the whole text needs on one unconstrained line.</summary>
        public Size GetMaximumSize() => Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
    }

    /// <summary>A label limited to Lines lines.</summary>
    public class MultiLineLabel : Label
    {
        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(MultiLineLabel), -1,
            propertyChanged: (b, o, n) => ((MultiLineLabel)b).MaxLines = (int)n);

        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }
    }
}

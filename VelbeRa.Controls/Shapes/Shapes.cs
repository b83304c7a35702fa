/*
 * Draws simple shapes from bindable properties. Each class recomputes its whole look in one
 * private method, and every property's change callback runs that method. CircleView sizes and
 * rounds itself from Radius. RectangleView restyles an inner BoxView. GradientView replaces its
 * Background with a linear brush.
 */
using Xamarin.Forms;

namespace VelbeRa.Controls.Shapes
{
    /// <summary>A filled circle of Radius in Color.</summary>
    public class CircleView : BoxView
    {
        /// <summary>
        /// The default radius of 5 gives a 10 by 10 circle. Every change to Radius resizes the view
        /// through ApplyRadius.
        /// </summary>
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleView), 5d,
            propertyChanged: (b, o, n) => ((CircleView)b).ApplyRadius());

        public CircleView()
        {
            // A default value raises no change callback, so the constructor applies the starting
            // radius itself.
            ApplyRadius();
        }

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        private void ApplyRadius()
        {
            // A corner radius equal to half the side turns the square into a circle. For example,
            // Radius 5 gives WidthRequest and HeightRequest of 10 and CornerRadius 5.
            WidthRequest = HeightRequest = Radius * 2;
            CornerRadius = new CornerRadius(Radius);
        }
    }

    /// <summary>
    /// A rectangle of Color: fills the view, or has ShapeSize (centred when PinToCenter) inset by
    /// ShapeMargin; Blur softens it into a shadow.
    /// </summary>
    public class RectangleView : ContentView
    {
        public static readonly BindableProperty ColorProperty = Create(nameof(Color), typeof(Color), Color.Default);
        public static readonly BindableProperty BlurProperty = Create(nameof(Blur), typeof(double), 0d);
        public static readonly BindableProperty PinToCenterProperty = Create(nameof(PinToCenter), typeof(bool), false);
        public static readonly BindableProperty ShapeSizeProperty = Create(nameof(ShapeSize), typeof(Size), Size.Zero);
        public static readonly BindableProperty ShapeMarginProperty = Create(nameof(ShapeMargin), typeof(double), 0d);

        /// <summary>
        /// The single child that carries the colour, size and margin; the outer view only hosts it.
        /// </summary>
        private readonly BoxView _box = new BoxView();

        public RectangleView()
        {
            Content = _box;
            // Taps pass through this view to whatever lies beneath it.
            InputTransparent = true;
            // Default values raise no change callback, so the starting look is applied here.
            Apply();
        }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Blur { get => (double)GetValue(BlurProperty); set => SetValue(BlurProperty, value); }
        public bool PinToCenter { get => (bool)GetValue(PinToCenterProperty); set => SetValue(PinToCenterProperty, value); }
        public Size ShapeSize { get => (Size)GetValue(ShapeSizeProperty); set => SetValue(ShapeSizeProperty, value); }
        public double ShapeMargin { get => (double)GetValue(ShapeMarginProperty); set => SetValue(ShapeMarginProperty, value); }

        private void Apply()
        {
            if (_box == null)
                return;

            // With Blur above 0, the colour drops to 60% of its alpha and the corners round to
            // Blur/4. For example, Blur 8 gives CornerRadius 2. Blur 0 gives a full-alpha colour
            // with square corners.
            _box.Color = Blur > 0 ? Color.MultiplyAlpha(0.6) : Color;
            _box.CornerRadius = new CornerRadius(Blur > 0 ? Blur / 4 : 0);
            // The size is used only when both sides are positive; otherwise -1 leaves the box
            // unsized. For example, ShapeSize (100, 0) is ignored entirely.
            var hasSize = ShapeSize.Width > 0 && ShapeSize.Height > 0;
            _box.WidthRequest = hasSize ? ShapeSize.Width : -1;
            _box.HeightRequest = hasSize ? ShapeSize.Height : -1;
            _box.HorizontalOptions = PinToCenter ? LayoutOptions.Center : LayoutOptions.Fill;
            _box.VerticalOptions = PinToCenter ? LayoutOptions.Center : LayoutOptions.Fill;
            // The same inset applies on all four sides.
            _box.Margin = new Thickness(ShapeMargin);
        }

        /// <summary>
        /// Every RectangleView property goes through this helper, so any change reruns Apply and
        /// restyles the whole box.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(RectangleView), defaultValue, propertyChanged: (b, o, n) => ((RectangleView)b).Apply());
    }

    /// <summary>A linear gradient from StartColor to EndColor, left to right when Horizontal, else top to bottom.</summary>
    public class GradientView : BoxView
    {
        public static readonly BindableProperty StartColorProperty = Create(nameof(StartColor), typeof(Color), Color.Transparent);
        public static readonly BindableProperty EndColorProperty = Create(nameof(EndColor), typeof(Color), Color.Transparent);
        public static readonly BindableProperty HorizontalProperty = Create(nameof(Horizontal), typeof(bool), true);

        public Color StartColor { get => (Color)GetValue(StartColorProperty); set => SetValue(StartColorProperty, value); }
        public Color EndColor { get => (Color)GetValue(EndColorProperty); set => SetValue(EndColorProperty, value); }
        public bool Horizontal { get => (bool)GetValue(HorizontalProperty); set => SetValue(HorizontalProperty, value); }

        private void Apply()
        {
            // Both points are relative to the view's bounds. (0,0) to (1,0) runs left to right,
            // and (0,0) to (0,1) runs top to bottom. StartColor sits at offset 0 and EndColor at
            // offset 1.
            Background = new LinearGradientBrush(
                new GradientStopCollection { new GradientStop(StartColor, 0), new GradientStop(EndColor, 1) },
                new Point(0, 0), Horizontal ? new Point(1, 0) : new Point(0, 1));
        }

        /// <summary>
        /// Every GradientView property is created here, so each change rebuilds the brush through
        /// Apply.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(GradientView), defaultValue, propertyChanged: (b, o, n) => ((GradientView)b).Apply());
    }
}

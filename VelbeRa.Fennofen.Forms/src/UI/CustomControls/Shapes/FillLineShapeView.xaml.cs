/*
 * Fills the canvas with parallel diagonal lines running from the top edge to the left edge. Lines
 * are LinesDistance apart and DotSize thick, both multiplied by DisplayScaleFactor. Each paint
 * clears the canvas and redraws every line.
 */
using Xamarin.Forms;
using SkiaSharp;
using VelbeRa.Controls.Shapes;
using SkiaSharp.Views.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Shapes
{
    public class FillLineShapeView : BaseShapeView
    {
        private const int DefaultLinesDistance = 8;

        public static readonly BindableProperty DotSizeProperty =
            BindableProperty.Create(nameof(DotSize), typeof(int), typeof(FillLineShapeView), 0);

        public static readonly BindableProperty LinesDistanceProperty =
            BindableProperty.Create(nameof(LinesDistance), typeof(int), typeof(FillLineShapeView), DefaultLinesDistance);


        public int DotSize
        {
            get => (int)GetValue(DotSizeProperty);
            set => SetValue(DotSizeProperty, value);
        }

        public int LinesDistance
        {
            get => (int)GetValue(LinesDistanceProperty);
            set => SetValue(LinesDistanceProperty, value);
        }

        protected override void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear();

            SKPaint linePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.ToSKColor(),
                StrokeWidth = DotSize * DisplayScaleFactor,
                StrokeCap = SKStrokeCap.Butt,
                IsAntialias = true
            };

            // Lines continue until x passes Width plus Height, so they also cover the bottom-right
            // corner.
            int maxAxis = info.Width + info.Height;

            float x = 0f;
            // A zero LinesDistance would leave x stuck at zero, so it is replaced by the default
            // 8, which is also written back to the bindable property.
            if (LinesDistance == default(int))
            {
                LinesDistance = DefaultLinesDistance;
            }
            while (x < maxAxis)
            {
                // Each path starts on the top edge at the old x and ends on the left edge at the
                // advanced x; e.g. distance 8 at scale 2 gives (0,0)-(0,16), then (16,0)-(0,32).
                SKPath path = new SKPath();
                path.MoveTo(x, 0);
                x += LinesDistance * DisplayScaleFactor;
                path.LineTo(0, x);
                canvas.DrawPath(path, linePaint);
            }
        }
    }
}

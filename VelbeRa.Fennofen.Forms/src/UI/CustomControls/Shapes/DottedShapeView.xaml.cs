/*
 * Draws one row of filled circles along the top edge of the canvas, each with radius DotSize,
 * spaced a fixed multiple of DotSize apart and scaled by DisplayScaleFactor.
 */
using Xamarin.Forms;
using SkiaSharp;
using VelbeRa.Controls.Shapes;
using SkiaSharp.Views.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Shapes
{
    public class DottedShapeView : BaseShapeView
    {
        public static readonly BindableProperty DotSizeProperty =
            BindableProperty.Create(nameof(DotSize), typeof(float), typeof(DottedShapeView), 0f);

        public float DotSize
        {
            get => (float)GetValue(DotSizeProperty);
            set => SetValue(DotSizeProperty, value);
        }
        
        protected override void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear();

            SKPaint linePaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Color.ToSKColor(),
                StrokeCap = SKStrokeCap.Round
            };

            // Centres sit four radii apart, so each dot of diameter 2r is followed by a gap of 2r;
            // e.g. DotSize 2 at scale 2 gives radius 4 and centres at 4, 20, 36.
            var scaledDotSize = DotSize * DisplayScaleFactor;
            var scaledDistance = scaledDotSize * 4;

            // The bound lets one last dot past Width be drawn, clipped at the right edge.
            for (float x = scaledDotSize; x <= info.Width + scaledDotSize; x += scaledDistance)
            {
                // The centre's y equals the radius, so every dot touches the top edge.
                canvas.DrawCircle(x, scaledDotSize, scaledDotSize, linePaint);
            }
        }
    }
}

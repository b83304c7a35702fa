/*
 * Draws a single horizontal dashed line across the full canvas width each time the surface is
 * painted. It uses the view's color and the three bindable integers for dot size, gap and phase.
 * These properties are read only when the paint is built inside OnCanvasViewPaintSurface.
 */
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using VelbeRa.Controls.Shapes;
using SkiaSharp.Views.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Shapes
{
    /// <summary>
    /// This view will make a long dotted line which should be used like a 
    /// separator between the different sections on the screen.
    /// </summary>
    public class LongDottedShapeView : BaseShapeView
    {
        /// <summary>
        /// Sets both the stroke thickness, which is multiplied by DisplayScaleFactor, and the
        /// unscaled length of each dash.
        /// </summary>
        public int DotSize
        {
            get { return (int)GetValue(DotSizeProperty); }
            set { SetValue(DotSizeProperty, value); }
        }

        /// <summary>
        /// Zero, the default, makes the gap equal to DotSize; for example, DotSize 4 with GapLength
        /// 0 gives the pattern 4 on, 4 off.
        /// </summary>
        public int GapLength
        {
            get { return (int)GetValue(GapLengthProperty); }
            set { SetValue(GapLengthProperty, value); }
        }

        /// <summary>
        /// Offset into the dash pattern where drawing starts, which shifts the dots along the line.
        /// </summary>
        public int Phase
        {
            get { return (int)GetValue(PhaseProperty); }
            set { SetValue(PhaseProperty, value); }
        }


        protected override void OnCanvasViewPaintSurface(object sender,
            SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            // Clearing first keeps dashes from an earlier paint at another width or phase from
            // remaining on the surface.
            canvas.Clear();

            SKPaint strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.ToSKColor(),                              // color of dotted lines
                StrokeWidth = (float)(DotSize * DisplayScaleFactor),    // size of the dots
                StrokeCap = SKStrokeCap.Butt,                           // shape of the line ends
                PathEffect = SKPathEffect.CreateDash(new float[]        // [on, off]
                {
                    (float)DotSize,
                    (float)(GapLength == 0 ? DotSize : GapLength),
                },  (float)(Phase))
            };

            SKPath linePath = new SKPath();
            linePath.MoveTo(0, 0);
            linePath.LineTo(info.Width, 0);                         // horizontal line

            canvas.DrawPath(linePath, strokePaint);
        }

        public static readonly BindableProperty DotSizeProperty =
            BindableProperty.Create("DotSize", typeof(int), typeof(DottedShapeView), 0, BindingMode.OneWay);

        public static readonly BindableProperty GapLengthProperty =
            BindableProperty.Create("GapLength", typeof(int), typeof(DottedShapeView), 0, BindingMode.OneWay);

        public static readonly BindableProperty PhaseProperty =
            BindableProperty.Create("Phase", typeof(int), typeof(DottedShapeView), 0, BindingMode.OneWay);
    
    }
}

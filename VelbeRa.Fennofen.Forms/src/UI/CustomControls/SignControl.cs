/*
 * Draws a freehand signature from touch input onto a SkiaSharp canvas. Touch events build one
 * SKPath per active touch id, kept in a dictionary while that touch is down. On release the path
 * moves to a completed list, and on cancel it is dropped. Each change invalidates the surface, and
 * the paint handler redraws every completed and in-progress path with the current color and line
 * width.
 */
using SkiaSharp;
using System.Collections.Generic;
using SkiaSharp.Views.Forms;
using VelbeRa.Controls.Shapes;
using VelbeRa.Controls.Touch;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class SignControl : BaseShapeView
    {
        public static readonly BindableProperty SignatureColorProperty =
           BindableProperty.Create(
               nameof(SignatureColor),
               typeof(Color),
               typeof(SignControl),
               Color.Black);
        public Color SignatureColor
        {
            get { return (Color)GetValue(SignatureColorProperty); }
            set { SetValue(SignatureColorProperty, value); }
        }

        public static readonly BindableProperty LineWidthProperty =
           BindableProperty.Create(
               nameof(LineWidth),
               typeof(int),
               typeof(SignControl),
               10);
        public int LineWidth
        {
            get { return (int)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        /// <summary>
        /// Finished strokes, kept in the order they ended and redrawn on every paint.
        /// </summary>
        private readonly List<SKPath> completedPaths = new List<SKPath>();
        /// <summary>
        /// Strokes still being drawn, keyed by touch id so several fingers can draw at once, each
        /// into its own path.
        /// </summary>
        private readonly Dictionary<long, SKPath> inProgressPaths = new Dictionary<long, SKPath>();

        protected override void OnTouchAction(object sender, TouchActionEventArgs e)
        {
            switch (e.Type)
            {
                case TouchActionType.Pressed:
                    // A second Pressed for an id that is already drawing is ignored, so the open
                    // stroke is not restarted.
                    if (!inProgressPaths.ContainsKey(e.Id))
                    {
                        SKPath path = new SKPath();
                        path.MoveTo(ConvertToPixel(e.Location));
                        inProgressPaths.Add(e.Id, path);
                        Canvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    // Moves for an id with no open stroke are ignored.
                    if (inProgressPaths.ContainsKey(e.Id))
                    {
                        inProgressPaths[e.Id].LineTo(ConvertToPixel(e.Location));
                        Canvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:

                    if (inProgressPaths.ContainsKey(e.Id))
                    {
                        // The same path object moves to the completed list; it is not copied.
                        completedPaths.Add(inProgressPaths[e.Id]);
                        inProgressPaths.Remove(e.Id);
                        Canvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Cancelled:
                    // A cancelled stroke is discarded, so only strokes that end in a normal
                    // release stay in the signature.
                    if (inProgressPaths.ContainsKey(e.Id))
                    {
                        inProgressPaths.Remove(e.Id);
                        Canvas.InvalidateSurface();
                    }
                    break;
            }
        }

        protected override void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            // The surface is cleared and every stroke is drawn again each time, so nothing carries
            // over between paints except the two path collections.
            canvas.Clear();

            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                Color = SignatureColor.ToSKColor(),
                StrokeWidth = LineWidth,
                IsAntialias = true
            };

            //Completed
            foreach (SKPath path in completedPaths)
            {
                canvas.DrawPath(path, paint);
            }

            // In-progress
            foreach (SKPath path in inProgressPaths.Values)
            {
                canvas.DrawPath(path, paint);
            }
        }
    }
}

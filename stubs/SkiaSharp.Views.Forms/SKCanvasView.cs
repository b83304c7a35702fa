// Stands in for SkiaSharp.Views.Forms (SKCanvasView, SKPaintSurfaceEventArgs, colour/point extensions) on the served
// SkiaSharp: the view paints into a raster surface of its own size (1 px per unit) and keeps the last picture.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty = BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);
        public static readonly BindableProperty EnableTouchEventsProperty = BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public bool IgnorePixelScaling { get => (bool)GetValue(IgnorePixelScalingProperty); set => SetValue(IgnorePixelScalingProperty, value); }
        public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

        /// <summary>The size of the drawing surface in pixels (empty until the view has a size).</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>What the last paint drew, or null before the first one.</summary>
        public SKImage Snapshot { get; private set; }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Repaints now when the view has a size (the native view would repaint on its next frame).</summary>
        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width);
            var height = (int)Math.Ceiling(Height);
            if (width <= 0 || height <= 0) return;

            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(width, height);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                var old = Snapshot;
                Snapshot = surface.Snapshot();
                old?.Dispose();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
            => new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));

        public static Color ToFormsColor(this SKColor color)
            => Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);

        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);

        public static Point ToFormsPoint(this SKPoint point) => new Point(point.X, point.Y);
    }
}

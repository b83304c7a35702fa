using SkiaSharp;
using SkiaSharp.Views.Forms;
using VelbeRa.Controls.Touch;
using Xamarin.Forms;

namespace VelbeRa.Controls.Shapes
{
    /// <summary>
    /// Base of the drawn views: hosts an SKCanvasView (Canvas) that subclasses paint in
    /// OnCanvasViewPaintSurface, repaints when a property changes, and hands raw touches to
    /// OnTouchAction.
    /// </summary>
    public abstract class BaseShapeView : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BaseShapeView), Color.Black);

        private float _displayScaleFactor = 1;

        protected BaseShapeView()
        {
            Canvas = new SKCanvasView();
            Canvas.PaintSurface += OnPaintSurface;
            Content = Canvas;

            var touch = new TouchEffect { Capture = true };
            touch.TouchAction += OnTouchAction;
            Effects.Add(touch);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public SKCanvasView Canvas { get; }

        /// <summary>Canvas pixels per device-independent unit, as of the last paint.</summary>
        public float DisplayScaleFactor => _displayScaleFactor;

        /// <summary>A point in view units as a canvas pixel position.</summary>
        public SKPoint ConvertToPixel(Point point) =>
            new SKPoint((float)(point.X * DisplayScaleFactor), (float)(point.Y * DisplayScaleFactor));

        protected abstract void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e);

        protected virtual void OnTouchAction(object sender, TouchActionEventArgs e)
        {
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            Canvas?.InvalidateSurface();
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (Canvas.Width > 0)
                _displayScaleFactor = (float)(e.Info.Width / Canvas.Width);

            OnCanvasViewPaintSurface(sender, e);
        }
    }
}

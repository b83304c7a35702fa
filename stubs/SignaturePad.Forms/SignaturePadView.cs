// Stands in for SignaturePad.Forms SignaturePadView: keeps the strokes drawn on it (AddStroke is what a finger on the pad
// does), raises StrokeCompleted/Cleared with their commands, and renders the signature to PNG/JPEG with the served SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    /// <summary>
    /// This stub adds no child views to the grid, so the caption, prompt, clear text and line
    /// colour are only stored and never shown, and touches draw nothing; the SignaturePad control
    /// shows those views and records strokes from touch, which here only AddStroke supplies.
    /// </summary>
    public class SignaturePadView : Grid
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign above the line");
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), "X");
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "clear");
        public static readonly BindableProperty StrokeCompletedCommandProperty = BindableProperty.Create(nameof(StrokeCompletedCommand), typeof(ICommand), typeof(SignaturePadView));
        public static readonly BindableProperty ClearedCommandProperty = BindableProperty.Create(nameof(ClearedCommand), typeof(ICommand), typeof(SignaturePadView));

        private readonly List<Point[]> _strokes = new List<Point[]>();

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color SignatureLineColor { get => (Color)GetValue(SignatureLineColorProperty); set => SetValue(SignatureLineColorProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public ICommand StrokeCompletedCommand { get => (ICommand)GetValue(StrokeCompletedCommandProperty); set => SetValue(StrokeCompletedCommandProperty, value); }
        public ICommand ClearedCommand { get => (ICommand)GetValue(ClearedCommandProperty); set => SetValue(ClearedCommandProperty, value); }

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public bool IsBlank => _strokes.Count == 0;

        /// <summary>The strokes in view coordinates, oldest first.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes => _strokes;

        /// <summary>One finished stroke (finger down, moves, up), in view coordinates.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0) return;
            _strokes.Add(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
            if (StrokeCompletedCommand?.CanExecute(null) == true) StrokeCompletedCommand.Execute(null);
        }

        public void Clear()
        {
            _strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
            if (ClearedCommand?.CanExecute(null) == true) ClearedCommand.Execute(null);
        }

        /// <summary>
        /// The signature as an image, scaled by scale; shouldCrop trims it to the strokes (plus half a stroke width),
        /// otherwise the whole pad is drawn. Null when the pad is blank.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, float scale, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var strokes = _strokes.ToList();
            var strokeWidth = StrokeWidth;
            var bounds = shouldCrop || Width <= 0 || Height <= 0 ? StrokeBounds(strokes, strokeWidth) : new SKRect(0, 0, (float)Width, (float)Height);
            return Task.Run(() => Render(strokes, bounds, strokeWidth, format, strokeColor, fillColor, scale));
        }

        private static SKRect StrokeBounds(List<Point[]> strokes, float strokeWidth)
        {
            var points = strokes.SelectMany(s => s).ToList();
            var rect = new SKRect((float)points.Min(p => p.X), (float)points.Min(p => p.Y), (float)points.Max(p => p.X), (float)points.Max(p => p.Y));
            rect.Inflate(strokeWidth / 2, strokeWidth / 2);
            return rect;
        }

        private static Stream Render(List<Point[]> strokes, SKRect bounds, float strokeWidth, SignatureImageFormat format, Color strokeColor, Color fillColor, float scale)
        {
            var width = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale));
            var height = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale));
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)))
            using (var paint = new SKPaint { Color = ToSKColor(strokeColor), StrokeWidth = strokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                var canvas = surface.Canvas;
                canvas.Clear(ToSKColor(fillColor));
                canvas.Scale(scale);
                canvas.Translate(-bounds.Left, -bounds.Top);
                foreach (var stroke in strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var point in stroke.Skip(1)) path.LineTo((float)point.X, (float)point.Y);
                        if (stroke.Length == 1) path.LineTo((float)stroke[0].X, (float)stroke[0].Y);
                        canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                {
                    var stream = new MemoryStream();
                    data.SaveTo(stream);
                    stream.Position = 0;
                    return stream;
                }
            }
        }

        private static SKColor ToSKColor(Color color)
            => color.A < 0 ? SKColors.Transparent : new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}

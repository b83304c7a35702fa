/*
 * Shows a loading image over a rectangle painted with a diagonal six-colour gradient and, on iOS
 * only, sweeps that rectangle back and forth while the view is visible. Changes to IsVisible start
 * or stop the sweep: Init starts a repeating timer and parks the rectangle at the negative offset,
 * each timer tick slides it to the positive offset and back, and DeInit stops the timer and the
 * animation. Both offsets are half the configured screen width and are fixed at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Core;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using ViewExtensions = Xamarin.Forms.ViewExtensions;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradientLoadingView : ContentView, IDisposable
    {
        private Timer _timer;
        private readonly int _transfValue;
        private readonly int _negativeTransfValue;

        public GradientLoadingView()
        {
            InitializeComponent();

            LoadingImage.Source = ResourceLoader.GetImageSource("LoadingScreenImage.png");

            // The cast happens before the integer division, so a width of 375.6 becomes 375 and
            // gives offsets of 187 and -187.
            _transfValue = (int)Config.DisplayScreenWidth / 2;
            _negativeTransfValue = -_transfValue;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only IsVisible changes act here: showing runs Init and hiding runs DeInit, so on iOS
            // each show creates a new timer.
            if(propertyName == nameof(IsVisible))
            {
                if (IsVisible)
                    Init();
                else
                    DeInit();
            }
        }

        private void Init()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The int converts to a uniform Thickness, so all four sides get the same negative
                // margin.
                PropgressIndicatorRectangle.Margin = _negativeTransfValue;

                // The first tick comes after 6 seconds and then one every 66 seconds, so each
                // tick's two 30-second moves (60 seconds) end before the next tick starts.
                _timer = new Timer(TimerTick, null, TimeSpan.FromMinutes(0.1), TimeSpan.FromMinutes(1.1));

                Task.Run(() =>
                {
                    // A 1 ms move jumps the rectangle straight to the negative offset on both
                    // axes, which is where each sweep begins.
                    return ViewExtensions.TranslateTo(PropgressIndicatorRectangle, _negativeTransfValue, _negativeTransfValue, 1, null);
                });
            }
        }

        private void DeInit()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _timer?.Dispose();

                // Aborting by this name stops a move that is still running.
                PropgressIndicatorRectangle.AbortAnimation(nameof(ViewExtensions.TranslateTo));
            }
        }

        private void TimerTick(object state)
        {
            Task.Run(() =>
            {
                // Moves diagonally to the positive offset over 30 seconds, then the continuation
                // moves it back to the negative offset over another 30 seconds.
                return ViewExtensions.TranslateTo(PropgressIndicatorRectangle, _transfValue, _transfValue, 30000, null)
                    .ContinueWith(t => { ViewExtensions.TranslateTo(PropgressIndicatorRectangle, _negativeTransfValue, _negativeTransfValue, 30000, null); });
            });
        }

        private void PropgressIndicatorRectangle_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;


            canvas.Clear();

            var skColors = new[]
            {
                SKColor.Parse("#0097c2"),
                SKColor.Parse("#223d70"),
                SKColor.Parse("#50215b"),
                SKColor.Parse("#b71e5f"),
                SKColor.Parse("#c22a48"),
                SKColor.Parse("#cc7e3c"),
            };

            using (var paint = new SKPaint())
            {
                // With null positions the six colours are spaced evenly from the top-left to the
                // bottom-right corner, and Mirror tiling repeats the gradient reversed outside
                // that span.
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(info.Size.Width, info.Size.Height), skColors, null, SKShaderTileMode.Mirror);
                canvas.DrawRect(info.Rect, paint);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();

            // On iOS, DeInit also aborts a running sweep; on other platforms it does nothing.
            DeInit();
        }
    }
}

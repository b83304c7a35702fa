/*
 * Lets the user pinch-zoom the content around the pinch point, with the zoom kept between 1x and
 * 4x.
 */
using System;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>A ScrollView whose content can be pinch-zoomed (between 1x and 4x).</summary>
    public class ZoomScrollView : ScrollView
    {
        private double _startScale = 1;

        public ZoomScrollView()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    // A new pinch starts from the current scale, so zooming continues from the
                    // last pinch.
                    _startScale = Content.Scale;
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    // The accumulated factor is not clamped; only the applied scale is. For
                    // example, factors 2, 2 and 1.5 give 6, but the content shows 4.
                    _startScale *= e.Scale;
                    Content.Scale = Math.Max(1, Math.Min(4, _startScale));
                    break;
            }
        }
    }
}

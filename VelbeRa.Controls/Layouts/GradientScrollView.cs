/*
 * A ScrollView placed in a Grid under two 20-unit BoxViews pinned to the top and bottom edges and
 * painted with vertical gradients. The ContentView property forwards its view into the inner
 * ScrollView. Changing StartColor or EndColor repaints both fades.
 */
using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts
{
    /// <summary>
    /// A ScrollView of ContentView with fading edges: a StartColor-to-EndColor gradient over its
    /// top and the reverse over its bottom.
    /// </summary>
    public class GradientScrollView : ContentView
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientScrollView), Color.Transparent,
            propertyChanged: (b, o, n) => ((GradientScrollView)b).UpdateFades());

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientScrollView), Color.Transparent,
            propertyChanged: (b, o, n) => ((GradientScrollView)b).UpdateFades());

        /// <summary>
        /// The view goes into the inner ScrollView's Content, not this view's Content, which holds
        /// the grid built in the constructor.
        /// </summary>
        public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(nameof(ContentView), typeof(View), typeof(GradientScrollView),
            propertyChanged: (b, o, n) => ((GradientScrollView)b)._scrollView.Content = (View)n);

        /// <summary>
        /// All three views are created by field initializers, before the constructor body assembles
        /// them.
        /// </summary>
        private readonly ScrollView _scrollView = new ScrollView();
        /// <summary>
        /// The fades ignore input, so touches on the edges still reach the scroll view beneath
        /// them.
        /// </summary>
        private readonly BoxView _topFade = new BoxView { HeightRequest = 20, VerticalOptions = LayoutOptions.Start, InputTransparent = true };
        private readonly BoxView _bottomFade = new BoxView { HeightRequest = 20, VerticalOptions = LayoutOptions.End, InputTransparent = true };

        public GradientScrollView()
        {
            // Children added later are drawn on top, so both fades overlay the scrolled content.
            Content = new Grid { Children = { _scrollView, _topFade, _bottomFade } };
            UpdateFades();
        }

        public Color StartColor { get => (Color)GetValue(StartColorProperty); set => SetValue(StartColorProperty, value); }
        public Color EndColor { get => (Color)GetValue(EndColorProperty); set => SetValue(EndColorProperty, value); }
        public View ContentView { get => (View)GetValue(ContentViewProperty); set => SetValue(ContentViewProperty, value); }

        /// <summary>
        /// This exposes the inner ScrollView so that callers can scroll it or read its scroll
        /// position.
        /// </summary>
        public ScrollView ScrollView => _scrollView;

        private void UpdateFades()
        {
            if (_topFade == null)
                return;

            // The top fade runs from StartColor at the edge to EndColor inward, and the bottom
            // fade mirrors it. With StartColor set to the page color and EndColor transparent,
            // content fades out at both edges.
            _topFade.Background = Fade(StartColor, EndColor);
            _bottomFade.Background = Fade(EndColor, StartColor);
        }

        /// <summary>
        /// The points are relative to the box, so the gradient runs from its top (0,0) to its
        /// bottom (0,1).
        /// </summary>
        private static Brush Fade(Color from, Color to) => new LinearGradientBrush(
            new GradientStopCollection { new GradientStop(from, 0), new GradientStop(to, 1) }, new Point(0, 0), new Point(0, 1));
    }
}

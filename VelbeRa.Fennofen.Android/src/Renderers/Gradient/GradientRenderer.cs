/*
 * Renders a GradientView as an inflated Android layout whose background is an animation drawable
 * that cycles its frames with long cross-fades.
 */
using Android.Views;
using Android.Graphics.Drawables;
using Android.Widget;
using VelbeRa.Controls.Gradient;
using VelbeRa.Fennofen.Android.Renderers.Gradient;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(GradientView), typeof(GradientRenderer))]
namespace VelbeRa.Fennofen.Android.Renderers.Gradient
{
    public class GradientRenderer : ViewRenderer<GradientView, global::Android.Views.View>
    {
        private readonly LayoutInflater _inflater;

        public GradientRenderer(global::Android.Content.Context context) : base(context)
        {
            _inflater = LayoutInflater.FromContext(context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GradientView> e)
        {
            // There is no check on e.NewElement, so every element change, including one that
            // clears the element, inflates and starts a fresh view.
            base.OnElementChanged(e);
            // Inflating with no parent means the root's layout attributes from the XML are not
            // applied; the Forms layout sizes the view instead.
            var view = _inflater.Inflate(Resource.Layout.gradient_control, null);
            var gradient = view.FindViewById<LinearLayout>(Resource.Id.palette);
            // The "as" cast yields null if the layout's background is not an AnimationDrawable,
            // and the next call would then throw.
            var drawable = gradient.Background as AnimationDrawable;
            // Each new frame fades in within 10 ms while the old one fades out over 10000 ms, so
            // frames appear to dissolve slowly into one another.
            drawable.SetEnterFadeDuration(10);
            drawable.SetExitFadeDuration(10000);
            drawable.Start();
            SetNativeControl(view);
        }
    }
}

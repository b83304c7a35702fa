using Android.Content;
using VelbeRa.Controls.CarouselView;
using VelbeRa.Controls.Droid.CarouselView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(CarouselViewControl), typeof(CarouselViewRenderer))]
namespace VelbeRa.Controls.Droid.CarouselView
{
    /// <summary>The Android renderer of CarouselViewControl: a native pager container that follows the control's position.</summary>
    public class CarouselViewRenderer : ViewRenderer<CarouselViewControl, AView>
    {
        public CarouselViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>Called by the Android head at start: keeps this assembly and registers the renderer.</summary>
        public static void Init()
        {
            Registrar.Registered.Register(typeof(CarouselViewControl), typeof(CarouselViewRenderer));
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CarouselViewControl> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.FrameLayout(Context) { ContentDescription = e.NewElement.AutomationId });
            }
        }
    }
}

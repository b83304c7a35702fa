using Trace.Droid;
using Trace.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fennofen.Tests.TraceDroid
{
    // Forms' platform services are process-wide, as on the device.
    [Collection("Device")]
    public class HybridWebViewBridgeTests
    {
        [Fact]
        public void ThePageFromTheAssetsTalksToTheAnnotationViewThroughTheJsBridge()
        {
            Forms.Init();
            var view = new AnnotationView();
            var renderer = new HybridWebViewRenderer(Android.App.Application.Context);
            renderer.SetElement(view.FindByName<HybridWebView>("HybridWebView"));

            Assert.Equal("file:///android_asset/index.html", renderer.Control.Url);
            // index.html sends its messages as window.jsBridge.invokeAction("Method|data").
            Assert.True(renderer.Control.InvokeFromPage("jsBridge", "invokeAction", "ShowSavingIndicator|"));
            // Up to the indicator: an earlier app's timers may go on posting to the main thread.
            while (!view.FindByName<Grid>("SavingIndicator").IsVisible && DeviceHost.MainThread.TryTake(out var action, 50))
                action();

            Assert.True(view.FindByName<Grid>("SavingIndicator").IsVisible);
        }
    }
}

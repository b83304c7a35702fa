using Android.Content;
using VelbeRa.Fennofen.Android.Renderers.WebView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;
using FormsWebView = Xamarin.Forms.WebView;
using HybridWebView = VelbeRa.Fennofen.Forms.UI.CustomControls.HybridWebView.HybridWebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace VelbeRa.Fennofen.Android.Renderers.WebView
{
    /// <summary>
    /// Shows a HybridWebView in a NativeWebView (which keeps its gestures from enclosing scroll views)
    /// and gives the page window.jsBridge, whose invokeAction(data) runs the element's Command. The base
    /// renderer loads the source, runs scripts and reports navigation.
    /// </summary>
    public class HybridWebViewRenderer : WebViewRenderer
    {
        public const string BridgeName = "jsBridge";

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        public new HybridWebView Element => base.Element as HybridWebView;

        // The bridge is added before the first page loads, so that page already sees it.
        protected override AWebView CreateNativeControl()
        {
            var webView = new NativeWebView(Context);
            webView.AddJavascriptInterface(new JsBridge(this), BridgeName);
            return webView;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsWebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                Control?.RemoveJavascriptInterface(BridgeName);
            }
        }
    }
}

using System.ComponentModel;
using Android.Content;
using Trace.Droid;
using Trace.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace Trace.Droid
{
    /// <summary>
    /// Shows a HybridWebView's page from the app's assets and exposes the JS bridge to it as window.jsBridge.
    /// The base renderer's web client stays, so Navigated still fires when the page has loaded.
    /// </summary>
    public class HybridWebViewRenderer : WebViewRenderer
    {
        public const string BridgeName = "jsBridge";
        private const string AssetRoot = "file:///android_asset/";

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        private HybridWebView HybridElement => Element as HybridWebView;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is HybridWebView old)
            {
                Control?.RemoveJavascriptInterface(BridgeName);
                old.Cleanup();
            }

            if (e.NewElement is HybridWebView)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.AllowFileAccess = true;
                Control.AddJavascriptInterface(new JSBridge(this), BridgeName);
                LoadPage();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == HybridWebView.UriProperty.PropertyName)
            {
                LoadPage();
            }
            else if (e.PropertyName == HybridWebView.MessageProperty.PropertyName && !string.IsNullOrEmpty(HybridElement?.Message))
            {
                // Android evaluates scripts directly; a Message set anyway is run the same way.
                Control.EvaluateJavascript(HybridElement.Message, null);
            }
        }

        private void LoadPage()
        {
            var uri = HybridElement?.Uri;
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }

            Control.LoadUrl(uri.Contains("://") ? uri : AssetRoot + uri.TrimStart('/'));
        }
    }
}

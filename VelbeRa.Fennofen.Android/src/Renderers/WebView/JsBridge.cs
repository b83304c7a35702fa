/*
 * Lets page JavaScript call invokeAction; each non-empty string it receives is passed to the
 * hybrid web view element's Command on the main thread.
 */
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Android.Renderers.WebView
{

    public class JsBridge : Java.Lang.Object
    {
        /// <summary>
        /// A weak reference lets the renderer be collected even though the WebView holds this
        /// bridge; after that, calls are ignored.
        /// </summary>
        readonly global::System.WeakReference<HybridWebViewRenderer> _hybridWebViewRenderer;

        public JsBridge(HybridWebViewRenderer hybridRenderer)
        {
            _hybridWebViewRenderer = new global::System.WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }
        
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            HybridWebViewRenderer hybridRenderer;

            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out hybridRenderer) && !string.IsNullOrEmpty(data))
            {
                // JavaScript interface methods run on a WebView background thread, so the command
                // is posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    hybridRenderer?.Element?.Command?.Execute(data);
                });
            }
        }
    }
}

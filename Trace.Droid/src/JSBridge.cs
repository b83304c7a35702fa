using System;
using Android.Webkit;
using Java.Interop;
using Trace.View;

namespace Trace.Droid
{
    /// <summary>
    /// The object page script calls as jsBridge.invokeAction("Method|data"). It holds the renderer weakly, so the
    /// page does not keep the renderer alive; HybridWebView runs the named action on the main thread.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        private readonly WeakReference<HybridWebViewRenderer> _renderer;

        public JSBridge(HybridWebViewRenderer renderer)
        {
            _renderer = new WeakReference<HybridWebViewRenderer>(renderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (_renderer.TryGetTarget(out var renderer) && renderer.Element is HybridWebView webView)
            {
                webView.InvokeAction(data);
            }
        }
    }
}

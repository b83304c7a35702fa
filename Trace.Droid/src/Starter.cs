using Trace.View;
using Xamarin.Forms.Internals;

namespace Trace.Droid
{
    /// <summary>
    /// Called by the Android head after Forms.Init: loads this assembly (so the linker keeps it) and registers
    /// the HybridWebView renderer, whichever assemblies Forms.Init scanned.
    /// </summary>
    public static class Starter
    {
        public static void Init()
        {
            Registrar.Registered.Register(typeof(HybridWebView), typeof(HybridWebViewRenderer));
        }
    }
}

/*
 * WebView subclass that keeps touch gestures for itself when it sits inside scrolling parents.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Java.Lang.Ref;
using Xamarin.Forms.Platform.Android;

namespace VelbeRa.Fennofen.Android.Renderers.WebView
{
    public class NativeWebView : global::Android.Webkit.WebView
    {
        public NativeWebView(Context context) : base(context)
        {
        }
            
        public NativeWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
            
        public NativeWebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Used by the runtime to wrap an existing Java WebView instance.
        /// </summary>
        public NativeWebView(IntPtr intPtr, JniHandleOwnership jniHandleOwnership) : base (intPtr, jniHandleOwnership)
        {
        }

        public override bool OnTouchEvent (MotionEvent e)
        {
            // Parents reset this flag when a new press starts, so it is set again on every event;
            // this stops an enclosing scroll view or list from taking over a drag while the page
            // pans or zooms.
            RequestDisallowInterceptTouchEvent (true);
            return base.OnTouchEvent (e);
        }

        public override void Destroy ()
        {
            base.Destroy ();
        }
    }
}

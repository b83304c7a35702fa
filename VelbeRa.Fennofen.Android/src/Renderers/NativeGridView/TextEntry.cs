/*
 * Provides an EditText subclass that satisfies ITextEntry. Focus forwards to RequestFocus, and the
 * shadowing Text property writes through to the base text and then places the cursor after the
 * last character. The constructors only pass their arguments to EditText, including the
 * handle-based one the Android runtime uses to wrap existing Java objects.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using System;
using VelbeRa.Controls;
using VelbeRa.Controls.Droid;
using VelbeRa.Controls.Droid.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using ListView = Android.Widget.ListView;
using View = Android.Views.View;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    /// <summary>
    /// EditText whose Text setter also moves the cursor to the end.
    /// </summary>
    public class TextEntry : EditText, ITextEntry
    {
        protected TextEntry(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public TextEntry(Context context) : base(context)
        {
        }

        public TextEntry(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextEntry(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TextEntry(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public void Focus()
        {
            RequestFocus();
        }

        /// <summary>
        /// Declared with new, so the cursor move happens only through a TextEntry-typed reference;
        /// assignments made through an EditText or TextView reference skip it.
        /// </summary>
        public new string Text
        {
            set
            {
                // The length is read back from base.Text rather than from value, falling back to
                // position 0 when that read yields null.
                base.Text = value;
                // Keeps the cursor after the last character when text is set in code.
                SetSelection(base.Text?.Length ?? 0);
            }

            get => base.Text;
        }
    }
}

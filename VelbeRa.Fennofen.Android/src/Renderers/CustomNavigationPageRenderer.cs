/*
 * Gives a Forms navigation page's Android view the background color of the root page on its stack,
 * once, when the renderer first gets an element.
 */
using Android.Content;
using Android.Widget;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using AView = Android.Views.View;

namespace VelbeRa.Fennofen.Android.Renderers
{
    public class CustomNavigationPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        public CustomNavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            // Runs only on the first attach, when there is no old element and a new one exists, so
            // later element swaps keep the color set the first time.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            try
            {
                var navPage = this.Element;

                // First() returns the root page, not the top one; an empty stack throws here, and
                // the empty catch swallows that and any other error, leaving the default
                // background.
                var currentPage = navPage.Pages.First();

                //This automatically sets our background color by pulling it from the current page.
                SetBackgroundColor(ColorExtensions.ToAndroid((currentPage.BackgroundColor)));
            }
            catch (Exception ex)
            {
            }
        }
    }
}

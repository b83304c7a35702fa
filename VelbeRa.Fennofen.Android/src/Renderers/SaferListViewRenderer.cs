/*
 * List renderer that, for a FennofenListView, can clear focus and hide the keyboard in rows as
 * they are recycled, and can run a tapped command when a touch starts outside every visible row.
 * Both behaviors are hooked when the element attaches and re-evaluated when their properties
 * change. Each hook unsubscribes before it subscribes, which keeps at most one handler per event.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Widget;
using VelbeRa.Fennofen.Forms.UI.CustomControls;
using AView = Android.Views.View;
using Android.Views;
using System.ComponentModel;
using Android.Graphics;
using Rect = Android.Graphics.Rect;
using VelbeRa.Fennofen.Android.Renderers;

namespace VelbeRa.Fennofen.Android.Renderers
{
    //Problem describe here http://stackoverflow.com/a/40784085
    //With respect to https://forums.xamarin.com/discussion/comment/215497#Comment_215497
    public class SaferListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// The members below assume the element is a FennofenListView; for any other ListView this is
        /// null.
        /// </summary>
        public FennofenListView FormsElement => Element as FennofenListView;

        public SaferListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            // Without a native list there is nothing to hook.
            if (Control == null)
            {
                return;
            }
            
            if (FormsElement.ShouldClearViewFocusOnRecycle)
            {
                // Removing first prevents a duplicate subscription when a new element attaches to
                // the same native list.
                Control.Recycler -= ClearViewFocus;
                Control.Recycler += ClearViewFocus;
            }

            if (Control != null && FormsElement.TappedCommand != null)
            {
                Control.Touch -= OnTouch;
                Control.Touch += OnTouch;
            }
        }

        /// <summary>
        /// Fires the tapped command when a press lands outside every visible row, for example the
        /// empty space below the last item.
        /// </summary>
        private void OnTouch(object sender, TouchEventArgs args)
        {
            MotionEvent ev = args.Event;

            // Subscribing to Touch marks events handled by default, so the list's own touch
            // handling is called here by hand to keep scrolling and row taps working.
            Control.OnTouchEvent(ev);

            // Only the press starts the check, so each gesture fires at most once, at touch start,
            // even if it becomes a scroll.
            if (ev.ActionMasked == MotionEventActions.Down)
            {
                Rect childRect = new Rect();
                var location = new int[2];
                Control.GetLocationOnScreen(location);
                // Screen coordinates are shifted into the list's coordinates to match the
                // children's hit rects. Example: list at screen y 200, touch at raw y 650 gives
                // 450, which falls inside a row spanning 400 to 500.
                var realX = (int)ev.RawX - location[0];
                var realY = (int)ev.RawY - location[1];
                AView childTapped = null;
                // The children are only the rows on screen, so the search is bounded by visible
                // rows.
                for (var i = 0; i < Control.ChildCount; i++)
                {
                    var child = Control.GetChildAt(i);
                    child.GetHitRect(childRect);
                    if (childRect.Contains(realX, realY))
                    {
                        childTapped = child;
                        break;
                    }
                }

                if (childTapped == null)
                    FormsElement.TappedCommand.Execute(null);
            }
        }
        
        /// <summary>
        /// A recycled row that kept focus, such as one holding a text field, would carry focus and
        /// the open keyboard into the item it is reused for. Focus is cleared and the keyboard is
        /// hidden through the row's window token, with no flags.
        /// </summary>
        private void ClearViewFocus(object sender, AbsListView.RecyclerEventArgs args)
        {
           if (args.View.HasFocus)
           {
               args.View.ClearFocus();
               var inputManager = args.View.Context.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
               inputManager?.HideSoftInputFromWindow(args.View.WindowToken, 0);
           }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The handler is always removed before it is optionally re-added, so turning the flag
            // off detaches it and turning it on never attaches twice.
            if (e.PropertyName == nameof(FormsElement.ShouldClearViewFocusOnRecycle))
            {
                //We don't want to attach more than once
                Control.Recycler -= ClearViewFocus;
           
                if (FormsElement.ShouldClearViewFocusOnRecycle)
                {
                    Control.Recycler += ClearViewFocus;
                }
            }
            else if (e.PropertyName == nameof(FormsElement.TappedCommand))
            {
                // Same remove-then-add pattern: a null command leaves no touch handler, and a
                // non-null one leaves exactly one.
                Control.Touch -= OnTouch;
                
                if (FormsElement.TappedCommand != null)
                {
                    Control.Touch += OnTouch;
                }
            }
        }
    }
}

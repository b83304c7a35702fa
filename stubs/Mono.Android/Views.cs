// Stand-in for Android.Views(.Animations/.InputMethods) of Mono.Android: a view tree without drawing, that keeps
// the state the code sets (text, visibility, focus, layout) and raises the events a touch would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 255 }
    public enum Keycode { Unknown = 0, Home = 3, Back = 4, Enter = 66, Menu = 82 }
    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float rawX, float rawY) { Action = action; RawX = rawX; RawY = rawY; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float RawX { get; }
        public float RawY { get; }
        /// <summary>
        /// GetX and GetY give the raw screen position here, while on Android they are relative to
        /// the view that receives the event.
        /// </summary>
        public float GetX() => RawX;
        public float GetY() => RawY;
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat) : this(action, code) { RepeatCount = repeat; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; }
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        private bool _hasFocus;
        private ViewStates _visibility;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Context = App.Application.Context; }

        public Context Context { get; }
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; } = new Drawable();
        public bool Clickable { get; set; }
        public bool Enabled { get; set; } = true;
        public string ContentDescription { get; set; }
        public float Alpha { get; set; } = 1;
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public Animation Animation { get; set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; } = true;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public IBinder WindowToken { get; } = new Binder();
        public virtual bool HasFocus => _hasFocus;
        public bool IsFocused => _hasFocus;

        public ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void StartAnimation(Animation animation) { Animation = animation; animation.Start(); }
        public void ClearAnimation() { Animation?.Cancel(); Animation = null; }

        public bool RequestFocus()
        {
            // Android also refuses focus in touch mode when FocusableInTouchMode is false; this
            // stub ignores that setting.
            if (!Focusable || _visibility != ViewStates.Visible) return false;
            if (!_hasFocus) { RootView.FindFocus()?.ClearFocus(); SetFocus(true); }
            return true;
        }

        public void ClearFocus() { if (_hasFocus) SetFocus(false); }

        private void SetFocus(bool focus)
        {
            _hasFocus = focus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focus));
        }

        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }
        public virtual View FindFocus() => _hasFocus ? this : null;

        /// <summary>What a tap does: the click listeners run.</summary>
        public bool PerformClick()
        {
            // Android's performClick runs the click listener even on a disabled view; this stub
            // returns false and skips the listener when Enabled is false.
            if (Click == null || !Enabled) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>What a touch does: the touch listeners get it first, else OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // An Up on a clickable view returns false here when no Click handler is attached or
            // the view is disabled, while Android's onTouchEvent returns true for any clickable
            // view.
            if (e.ActionMasked == MotionEventActions.Up && Clickable) return PerformClick();
            return Clickable;
        }

        protected void OnScrollChanged(int l, int t, int oldl, int oldt) => ScrollChange?.Invoke(this, new ScrollChangeEventArgs(l, t, oldl, oldt));

        public void GetHitRect(Rect outRect) => outRect.Set(Left, Top, Left + Width, Top + Height);

        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            // Only the Left and Top offsets of the ancestors are summed, with no scroll offsets or
            // window position as Android adds.
            for (View v = this; v != null; v = v.Parent as View) { x += v.Left; y += v.Top; }
            location[0] = x; location[1] = y;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id, typeof(T));

        /// <summary>
        /// The view with this id. In a layout the device inflated without knowing it (the app ships no layout
        /// files here) a missing view is created on first look-up, as the type the code asks for.
        /// </summary>
        public View FindViewById(int id) => FindViewById(id, typeof(View));

        private View FindViewById(int id, Type type)
        {
            var found = FindViewTraversal(id);
            if (found != null || !(RootView is ViewGroup root) || !root.IsInflatedPlaceholder) return found;
            var view = (View)Activator.CreateInstance(type, Context);
            view.Id = id;
            root.AddView(view);
            return view;
        }

        protected internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(int x, int y, int oldX, int oldY) { ScrollX = x; ScrollY = y; OldScrollX = oldX; OldScrollY = oldY; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context) { }
        protected ViewGroup(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Set on the root of a layout inflated without a layout description (see FindViewById).</summary>
        public bool IsInflatedPlaceholder { get; internal set; }
        public bool DisallowIntercept { get; private set; }
        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// Android throws IllegalStateException when the child already has a parent; this stub
        /// moves the child from its old group instead.
        /// </summary>
        public virtual void AddView(View child)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            _children.Add(child);
            child.Parent = this;
        }

        public void AddView(View child, LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child); }
        public virtual void RemoveView(View child) { if (_children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in _children.ToList()) RemoveView(c); }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowIntercept = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override View FindFocus() => base.FindFocus() ?? _children.Select(c => c.FindFocus()).FirstOrDefault(f => f != null);
        public override bool HasFocus => FindFocus() != null;
        protected internal override View FindViewTraversal(int id) => base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>
    /// Inflates layouts by id. The app's layout files are not part of this build: a layout registered with
    /// <see cref="Register"/> is built by its builder; any other comes out as an empty group whose views are made
    /// on first look-up.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<int, Func<Context, View>> Layouts = new Dictionary<int, Func<Context, View>>();
        private readonly Context _context;

        private LayoutInflater(Context context) { _context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);
        public static void Register(int layoutId, Func<Context, View> build) { lock (Layouts) Layouts[layoutId] = build; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            Func<Context, View> build;
            lock (Layouts) Layouts.TryGetValue(resource, out build);
            var view = build?.Invoke(_context) ?? new Widget.LinearLayout(_context) { IsInflatedPlaceholder = true };
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.CopyFrom(Content.Res.Resources.System.DisplayMetrics);
    }
}

namespace Android.Views.Animations
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public interface IInterpolator { float GetInterpolation(float input); }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    /// <summary>An animation; the text phone does not draw, so it only keeps its settings and running state.</summary>
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public IInterpolator Interpolator { get; set; }
        public bool HasStarted { get; private set; }
        public void Start() => HasStarted = true;
        public void Cancel() => HasStarted = false;
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { FromAlpha = fromAlpha; ToAlpha = toAlpha; }
        public float FromAlpha { get; }
        public float ToAlpha { get; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    /// <summary>The on-screen keyboard: shown or hidden.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsSoftInputShown { get; private set; }

        /// <summary>
        /// The window token and flags are ignored, so this hides the keyboard whatever view asks,
        /// while Android only hides it for the window that holds input.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var was = IsSoftInputShown;
            IsSoftInputShown = false;
            return was;
        }

        /// <summary>
        /// Any non-null view shows the keyboard here, while Android returns false unless that view
        /// is the one currently taking input.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsSoftInputShown = view != null;
            return IsSoftInputShown;
        }
    }
}

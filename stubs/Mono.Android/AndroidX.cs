// Stand-in for the AndroidX bindings (AppCompat, Core, RecyclerView, SwipeRefreshLayout) on the text phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context) { }
        public bool Refreshing { get; set; }
        public int DistanceToTriggerSync { get; private set; } = 64;
        public event EventHandler Refresh;
        public void SetDistanceToTriggerSync(int distance) => DistanceToTriggerSync = distance;

        /// <summary>What a pull-down past the trigger distance does.</summary>
        public void PullToRefresh(int distance)
        {
            if (distance < DistanceToTriggerSync) return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>A recycler view that lays out every item: one view holder per position, created and bound by the adapter.</summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context) { }

        /// <summary>
        /// The animator is ignored here, while AndroidX uses it to animate item changes.
        /// </summary>
        public void SetItemAnimator(ItemAnimator animator) { }
        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;
        public LayoutManager GetLayoutManager() => _layoutManager;
        public Adapter GetAdapter() => _adapter;
        public void AddItemDecoration(ItemDecoration decoration) => _decorations.Add(decoration);

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Detach(this);
            _adapter = adapter;
            _adapter?.Attach(this);
            Relayout();
        }

        public int GetChildAdapterPosition(View child) => _holders.FindIndex(h => h.ItemView == child);

        /// <summary>
        /// Unlike AndroidX, which binds only visible positions and recycles holders, this rebuilds
        /// and binds a holder for every item, and the offsets decorations write are dropped rather
        /// than applied.
        /// </summary>
        internal void Relayout()
        {
            RemoveAllViews();
            _holders.Clear();
            if (_adapter == null) return;
            for (var i = 0; i < _adapter.ItemCount; i++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
                holder.AdapterPosition = i;
                _holders.Add(holder);
                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, i);
                foreach (var d in _decorations) d.GetItemOffsets(new Rect(), holder.ItemView, this, new State());
            }
            (_layoutManager as LinearLayoutManager)?.SetFirstVisible(_holders.Count > 0 ? 0 : -1);
        }

        internal void Rebind(int start, int count)
        {
            if (_adapter == null || _holders.Count != _adapter.ItemCount) { Relayout(); return; }
            for (var i = Math.Max(0, start); i < Math.Min(_holders.Count, start + count); i++) _adapter.OnBindViewHolder(_holders[i], i);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _views = new List<RecyclerView>();
            internal void Attach(RecyclerView view) => _views.Add(view);
            internal void Detach(RecyclerView view) => _views.Remove(view);

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;

            public void NotifyDataSetChanged() { foreach (var v in _views) v.Relayout(); }
            public void NotifyItemChanged(int position) { foreach (var v in _views) v.Rebind(position, 1); }
            public void NotifyItemRangeChanged(int positionStart, int itemCount) { foreach (var v in _views) v.Rebind(positionStart, itemCount); }
            /// <summary>
            /// Rebuilds every holder, where AndroidX updates only the affected positions.
            /// </summary>
            public void NotifyItemInserted(int position) => NotifyDataSetChanged();
            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public class State : Java.Lang.Object { }
        public abstract class LayoutManager : Java.Lang.Object { }
        public abstract class ItemAnimator : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        private int _firstVisible = -1;
        public LinearLayoutManager(Context context) { }
        internal void SetFirstVisible(int position) => _firstVisible = position;
        /// <summary>
        /// Gives 0 after any non-empty layout whatever the scrolling, unlike AndroidX, which
        /// reports the position actually visible.
        /// </summary>
        public int FindFirstVisibleItemPosition() => _firstVisible;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
        public SpanSizeLookup SpanSizeLookupValue { get; private set; }
        /// <summary>
        /// The lookup is stored but never consulted by this layout, unlike AndroidX.
        /// </summary>
        public void SetSpanSizeLookup(SpanSizeLookup lookup) => SpanSizeLookupValue = lookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }
}

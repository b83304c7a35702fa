/*
 * Feeds a collection of ListItemViewModel to a RecyclerView grid, with an optional header at
 * position 0 when HeaderView is set. When a header exists, GetRealItemPosition shifts positions
 * down by one and ItemCount adds one for it. GetItemViewType marks position 0 as TypeHeader so
 * GridSpanSizeLookup can stretch it across the grid. Binding an item refreshes its
 * GridItemViewHolder and raises ItemAppearing. A click raises ItemTap and then rebinds the same
 * item, so the card reflects any change made by the handlers.
 */
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.ObjectModel;
using VelbeRa.Controls.Droid;
using Android.Content;
using Android.Views;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Android.Views.Animations;
using static Android.Widget.ImageView;
using Xamarin.Forms.Internals;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    public class ItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Must not exceed the number of row ids that GridItemViewHolder holds, which is ten.
        /// </summary>
        private const int MaxNumberOfProperties = 10;
        public int ColumnCount { get; set; }
        public View HeaderView { get; set; }
        public event EventHandler<ItemTapEventArgs> ItemTap;
        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler HeaderAppearing;
        /// <summary>
        /// Public so GridSpanSizeLookup can compare view types against it.
        /// </summary>
        public const int TypeHeader = 0;
        private const int TypeItem = 1;
      
        private readonly LayoutInflater _inflater;
        private readonly FontManager _fontManager;
        private ObservableCollection<ListItemViewModel> _items;

        public ItemAdapter(Context context)
        {
            _inflater = LayoutInflater.From(context);
            _fontManager = FontManager.GetInstance(context);
        }

        public void SetData(ObservableCollection<ListItemViewModel> items, int firstItemIndex)
        {
            _items = items;

            // The new collection may differ in size from the previous one, so the whole set is
            // reported as changed.
            NotifyDataSetChanged();
        }

        #region RecyclerView.Adapter

        /// <summary>
        /// Takes an adapter position; with a header, position 3 maps to _items[2].
        /// </summary>
        public ListItemViewModel this[int position] => _items[GetRealItemPosition(position)];

        /// <summary>
        /// Ids are the adapter positions themselves, so an item's id changes when items before it
        /// are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public int GetRealItemPosition(int position)
        {
            if (this.HeaderView == null)
                return position;
            return position - 1;            
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is GridItemViewHolder vh)
            {
                var item = this[position];
                vh.UpdateValues(item);

                // The Tag stores the holder so the shared click handler can find which item was
                // tapped.
                vh.View.Tag = vh;

                // Removing the handler before adding it means a rebound view keeps exactly one
                // subscription instead of gaining one per bind.
                vh.View.Click -= ConvertView_Click;
                vh.View.Click += ConvertView_Click;

                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(item));
            }
            else if (holder is GridHeaderViewHolder)
            {
                this.HeaderAppearing?.Invoke(this, EventArgs.Empty);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TypeItem)
            {
                var v = _inflater.Inflate(2131427382, null);

                return new GridItemViewHolder(v, _fontManager, MaxNumberOfProperties);
            }
            else
            {
                // Every header holder wraps the same HeaderView instance.
                var v = this.HeaderView;
                return new GridHeaderViewHolder(v);
            }
        }

        public override int GetItemViewType(int position)
        {
            if (IsHeader(position))
                return TypeHeader;
            return TypeItem;
        }

        public override int ItemCount
        {
            get
            {
                // Before SetData is called the collection is null and counts as zero items.
                var count = _items?.Count ?? 0;

                if (HeaderView != null)
                    return count + 1;

                return count;
            }
        }

        #endregion

        #region Events

        private void ConvertView_Click(object sender, EventArgs e)
        {
            // The holder is recovered from the Tag set in OnBindViewHolder.
            var view = (GridItemViewHolder)((View)sender).Tag;

            ItemTap?.Invoke(sender, new ItemTapEventArgs(view.Item));

            view?.UpdateValues(view.Item);
        }

        #endregion

        #region Utils

        private bool IsHeader(int position)
        {
            return HeaderView != null && position == 0;
        }
        #endregion
    }

    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(ListItemViewModel item)
        {
            Item = item;
        }

        public ListItemViewModel Item { get; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public ItemAppearingEventArgs(ListItemViewModel item)
        {
            Item = item;
        }

        public ListItemViewModel Item { get; set; }
    }
}

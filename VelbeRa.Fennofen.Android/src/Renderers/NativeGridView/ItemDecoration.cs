/*
 * Sets the offsets around each cell of a RecyclerView grid so that columns share an equal
 * horizontal gap and every row after the first gets a top gap. Cells of view type 0 get no
 * offsets. Other cells have their position mapped through the adapter and their column worked out
 * from the grid's span count.
 */
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Views;
using VelbeRa.Controls.Droid;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    public class ItemDecoration : AndroidX.RecyclerView.Widget.RecyclerView.ItemDecoration
    {
        public override void GetItemOffsets(Rect outRect, View view, AndroidX.RecyclerView.Widget.RecyclerView parent, AndroidX.RecyclerView.Widget.RecyclerView.State state)
        {
            int spacingHorizontal = 8.5f.ToPx(view.Context);
            int spacingVertical = 8.5f.ToPx(view.Context);

            int position = parent.GetChildAdapterPosition(view);
            var adapter = parent.GetAdapter() as ItemAdapter;
            var type = adapter.GetItemViewType(position);

            if (type == 0)
            {
                return;
            }

            position = adapter.GetRealItemPosition(position);

            if (parent.GetLayoutManager() is GridLayoutManager layoutManager)
            {
                int spanCount = layoutManager.SpanCount;
                int column = position % spanCount;

                // Splitting the gap by column keeps every cell the same width. With a 24 px gap
                // and 3 spans, the left and right offsets are 0/16 for column 0, 8/8 for column 1
                // and 16/0 for column 2.
                outRect.Left = column * spacingHorizontal / spanCount;
                outRect.Right = spacingHorizontal - (column + 1) * spacingHorizontal / spanCount;

                // The first row has no top offset, so the grid starts flush with whatever sits
                // above it.
                if (position >= spanCount)
                {
                    outRect.Top = spacingVertical; // item top
                }
            }
        }
    }
}

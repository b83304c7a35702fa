/*
 * Tells the GridLayoutManager how many columns each position occupies: the header takes the
 * adapter's ColumnCount so it spans the full row, and every other position takes one column.
 */
using AndroidX.RecyclerView.Widget;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    public class GridSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly ItemAdapter _itemAdapter;

        public GridSpanSizeLookup(ItemAdapter itemAdapter)
        {
            _itemAdapter = itemAdapter;
        }

        public override int GetSpanSize(int position)
        {
            int itemViewType = _itemAdapter.GetItemViewType(position);

            switch (itemViewType)
            {
                case ItemAdapter.TypeHeader:
                    return _itemAdapter.ColumnCount;
                default:
                    return 1;
            }
        }
    }
}

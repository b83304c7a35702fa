/*
 * View holder that wraps a header view for a RecyclerView adapter.
 */
using System;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    public class GridHeaderViewHolder : RecyclerView.ViewHolder
    {
        private readonly View _headerView;

        /// <summary>
        /// Used by the runtime to wrap an existing Java object; _headerView stays null in that
        /// case.
        /// </summary>
        public GridHeaderViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public GridHeaderViewHolder(View headerView) : base(headerView)
        {
            _headerView = headerView;
        }
    }
}

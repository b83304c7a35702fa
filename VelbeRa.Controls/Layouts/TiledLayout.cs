/*
 * Arranges the visible children in rows of equal-width tiles. The column count comes from
 * ColumnCount, or else from how many InitialChildWidth tiles fit the width. OnMeasure and
 * LayoutChildren share ColumnsFor, TileWidth and TileHeight, so the measured height matches the
 * arranged rows. Every child added gets its own tap recognizer, which can blink the tile and then
 * runs ItemTappedCommand with the tile's BindingContext.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts
{
    /// <summary>
    /// Lays its children out as tiles, row by row: ColumnCount columns (or as many of
    /// InitialChildWidth as fit), Spacing apart, square when IsSquare. A tapped tile runs
    /// ItemTappedCommand with its BindingContext (blinking first when DoesTileBlinkOnTap).
    /// </summary>
    public class TiledLayout : Layout<View>
    {
        /// <summary>
        /// The four layout properties are created through the Create helper at the bottom, so any
        /// change to them relays the tiles. The two tap properties are only read when a tap
        /// happens.
        /// </summary>
        public static readonly BindableProperty ColumnCountProperty = Create(nameof(ColumnCount), typeof(int), 0);
        public static readonly BindableProperty InitialChildWidthProperty = Create(nameof(InitialChildWidth), typeof(double), 150d);
        public static readonly BindableProperty SpacingProperty = Create(nameof(Spacing), typeof(double), 0d);
        public static readonly BindableProperty IsSquareProperty = Create(nameof(IsSquare), typeof(bool), false);
        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(TiledLayout));
        public static readonly BindableProperty DoesTileBlinkOnTapProperty = BindableProperty.Create(nameof(DoesTileBlinkOnTap), typeof(bool), typeof(TiledLayout), false);

        public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }
        public double InitialChildWidth { get => (double)GetValue(InitialChildWidthProperty); set => SetValue(InitialChildWidthProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
        public bool IsSquare { get => (bool)GetValue(IsSquareProperty); set => SetValue(IsSquareProperty, value); }
        public ICommand ItemTappedCommand { get => (ICommand)GetValue(ItemTappedCommandProperty); set => SetValue(ItemTappedCommandProperty, value); }
        public bool DoesTileBlinkOnTap { get => (bool)GetValue(DoesTileBlinkOnTapProperty); set => SetValue(DoesTileBlinkOnTapProperty, value); }

        /// <summary>The column count for a width: ColumnCount when set, else the InitialChildWidth tiles that fit (at least one).</summary>
        public int ColumnsFor(double width)
        {
            // Any positive ColumnCount wins. Zero or a negative value means the count is worked
            // out from the width.
            if (ColumnCount > 0)
                return ColumnCount;
            // An unbounded or empty width, or a non-positive tile width, gives one column instead
            // of a division that makes no sense.
            if (double.IsInfinity(width) || width <= 0 || InitialChildWidth <= 0)
                return 1;

            // Adding one Spacing to the width accounts for n tiles needing only n-1 gaps. With
            // width 500, tile width 150 and spacing 10, 510/160 = 3.19 gives 3 columns.
            return Math.Max(1, (int)((width + Spacing) / (InitialChildWidth + Spacing)));
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The handler captures this view and reads its BindingContext at tap time, so a
            // context set after the child was added is still used.
            if (child is View view)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) =>
                {
                    if (DoesTileBlinkOnTap)
                    {
                        // The blink dims the tile to 0.4 and back over 100 ms each, so the command
                        // starts about 200 ms after the tap.
                        await view.FadeTo(0.4, 100);
                        await view.FadeTo(1, 100);
                    }
                    // The command is checked and run with the tile's own BindingContext, not with
                    // the layout's.
                    if (ItemTappedCommand?.CanExecute(view.BindingContext) == true)
                        ItemTappedCommand.Execute(view.BindingContext);
                };
                view.GestureRecognizers.Add(tap);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Hidden children take no cell, so the tiles after them move up to fill the gap.
            var visible = Children.Where(c => c.IsVisible).ToList();
            // When the width is unbounded, the width becomes ColumnsFor(infinity) times
            // InitialChildWidth, without spacing. ColumnCount 4 at 150 asks for 600, while
            // automatic columns ask for 150 and one column.
            var width = double.IsInfinity(widthConstraint) ? ColumnsFor(widthConstraint) * InitialChildWidth : widthConstraint;
            var columns = ColumnsFor(width);
            var tileWidth = TileWidth(width, columns);
            double height = 0;
            for (var start = 0; start < visible.Count; start += columns)
            {
                // A row is as tall as its tallest tile, and Spacing is added only between rows.
                // Rows of 100 and 120 with spacing 10 measure 230. No visible children measure 0
                // high.
                var rowHeight = visible.Skip(start).Take(columns).Max(c => TileHeight(c, tileWidth));
                height += rowHeight + (start > 0 ? Spacing : 0);
            }

            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var visible = Children.Where(c => c.IsVisible).ToList();
            var columns = ColumnsFor(width);
            var tileWidth = TileWidth(width, columns);
            var top = y;
            for (var start = 0; start < visible.Count; start += columns)
            {
                var row = visible.Skip(start).Take(columns).ToList();
                var rowHeight = row.Max(c => TileHeight(c, tileWidth));
                for (var i = 0; i < row.Count; i++)
                    LayoutChildIntoBoundingRegion(row[i], new Rectangle(x + i * (tileWidth + Spacing), top, tileWidth, rowHeight));
                top += rowHeight + Spacing;
            }
        }

        /// <summary>
        /// With width 500, 3 columns and spacing 10, each tile is (500 - 20) / 3 = 160. Max clamps
        /// to 0 when the gaps alone exceed the width.
        /// </summary>
        private double TileWidth(double width, int columns) => Math.Max(0, (width - Spacing * (columns - 1)) / columns);

        /// <summary>
        /// Square tiles skip measuring and use the tile width as their height. Other tiles are
        /// measured at the tile width with unbounded height, margins included.
        /// </summary>
        private double TileHeight(View child, double tileWidth) =>
            IsSquare ? tileWidth : child.Measure(tileWidth, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(TiledLayout), defaultValue, propertyChanged: (b, o, n) => ((TiledLayout)b).InvalidateLayout());
    }
}

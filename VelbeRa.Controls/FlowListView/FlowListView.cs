/*
 * Turns a flat item list into a grid-like list. ToRows cuts FlowItemsSource into rows of
 * FlowDesiredColumnCount items, and those row lists become the base ListView's ItemsSource. Each
 * row is shown by a FlowRowCell that lays its items across grid columns. A change to the source,
 * the column template or the column count rebuilds all rows, and an observable source triggers a
 * rebuild on every collection change. Tapping a cell's view runs FlowItemTappedCommand with that
 * item, while a row coming into view runs FlowItemAppearingCommand for each of its items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls.FlowListView
{
    /// <summary>How the columns of a row share the width.</summary>
    public enum FlowColumnExpand
    {
        None,
        First,
        Last,
        Proportional,
        ProportionalFirst,
        ProportionalLast
    }

    /// <summary>Marks items that stand for a "still loading" placeholder row.</summary>
    public interface IFlowLoadingModel
    {
    }

    /// <summary>
    /// A ListView that lays FlowItemsSource out in rows of FlowDesiredColumnCount columns, each
    /// cell built from FlowColumnTemplate; a tapped cell runs FlowItemTappedCommand with its item.
    /// </summary>
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).OnFlowItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).RebuildRows());

        /// <summary>
        /// Changing FlowColumnExpand rebuilds nothing; it takes effect when a cell's binding
        /// context next changes.
        /// </summary>
        public static readonly BindableProperty FlowColumnExpandProperty = BindableProperty.Create(nameof(FlowColumnExpand), typeof(FlowColumnExpand), typeof(FlowListView), FlowColumnExpand.None);

        public static readonly BindableProperty FlowDesiredColumnCountProperty = BindableProperty.Create(nameof(FlowDesiredColumnCount), typeof(int), typeof(FlowListView), 1,
            propertyChanged: (b, o, n) => ((FlowListView)b).RebuildRows());

        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView));

        public static readonly BindableProperty FlowItemAppearingCommandProperty = BindableProperty.Create(nameof(FlowItemAppearingCommand), typeof(ICommand), typeof(FlowListView));

        public static readonly BindableProperty FlowIsLoadingInfiniteEnabledProperty = BindableProperty.Create(nameof(FlowIsLoadingInfiniteEnabled), typeof(bool), typeof(FlowListView), false);

        public FlowListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public FlowListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            // The row template captures this list, so each cell can read the column settings and
            // report taps back.
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
            ItemAppearing += OnRowAppearing;
            // Clearing SelectedItem stops a row from staying selected. The handler fires once more
            // with null, and setting null again changes nothing, so it stops there.
            ItemSelected += (s, e) => SelectedItem = null;
        }

        /// <summary>Keeps the type in linked builds (the renderers find it by reflection).</summary>
        public static void Init()
        {
        }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public FlowColumnExpand FlowColumnExpand
        {
            get => (FlowColumnExpand)GetValue(FlowColumnExpandProperty);
            set => SetValue(FlowColumnExpandProperty, value);
        }

        public int FlowDesiredColumnCount
        {
            get => (int)GetValue(FlowDesiredColumnCountProperty);
            set => SetValue(FlowDesiredColumnCountProperty, value);
        }

        public ICommand FlowItemTappedCommand
        {
            get => (ICommand)GetValue(FlowItemTappedCommandProperty);
            set => SetValue(FlowItemTappedCommandProperty, value);
        }

        public ICommand FlowItemAppearingCommand
        {
            get => (ICommand)GetValue(FlowItemAppearingCommandProperty);
            set => SetValue(FlowItemAppearingCommandProperty, value);
        }

        public bool FlowIsLoadingInfiniteEnabled
        {
            get => (bool)GetValue(FlowIsLoadingInfiniteEnabledProperty);
            set => SetValue(FlowIsLoadingInfiniteEnabledProperty, value);
        }

        /// <summary>Splits items into consecutive rows of columnCount items (at least one column); the last row may be shorter.</summary>
        public static List<IList<object>> ToRows(IEnumerable items, int columnCount)
        {
            var rows = new List<IList<object>>();
            if (items == null)
                return rows;

            // A column count of zero or less is treated as one.
            columnCount = Math.Max(1, columnCount);
            List<object> row = null;
            foreach (var item in items)
            {
                // Example: 7 items with 3 columns give rows of 3, 3 and 1 items.
                if (row == null || row.Count == columnCount)
                {
                    row = new List<object>(columnCount);
                    rows.Add(row);
                }
                row.Add(item);
            }

            return rows;
        }

        internal void OnItemTapped(object item)
        {
            // The item itself is the parameter; a null command, or one that cannot execute, does
            // nothing.
            if (FlowItemTappedCommand?.CanExecute(item) == true)
                FlowItemTappedCommand.Execute(item);
        }

        private void OnFlowItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unhooking the old collection keeps a replaced source from triggering rebuilds of
            // this list.
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnFlowItemsChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnFlowItemsChanged;

            RebuildRows();
        }

        /// <summary>
        /// Any add, remove, move or reset rebuilds every row from scratch rather than patching the
        /// affected row.
        /// </summary>
        private void OnFlowItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildRows();

        private void RebuildRows()
        {
            // ToRows always returns new lists, so the ListView gets a new source each time, not a
            // change to the old one.
            ItemsSource = ToRows(FlowItemsSource, FlowDesiredColumnCount);
        }

        private void OnRowAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Items that are not row lists, or the lack of a command, end the call.
            if (!(e.Item is IList<object> row) || FlowItemAppearingCommand == null)
                return;

            // CanExecute is checked per item, so items the command refuses are skipped without
            // stopping the rest of the row.
            foreach (var item in row.Where(i => FlowItemAppearingCommand.CanExecute(i)))
                FlowItemAppearingCommand.Execute(item);
        }

        /// <summary>One row: a grid of equal columns, each holding the column template's view for its item.</summary>
        private class FlowRowCell : ViewCell
        {
            /// <summary>
            /// The owning list, read on every rebind for the current column count, template and
            /// expand mode.
            /// </summary>
            private readonly FlowListView _owner;
            private readonly Grid _grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            public FlowRowCell(FlowListView owner)
            {
                _owner = owner;
                View = _grid;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                // Cells are reused for different rows, so the previous row's columns and views are
                // removed before the new row is laid out.
                _grid.Children.Clear();
                _grid.ColumnDefinitions.Clear();
                if (!(BindingContext is IList<object> row))
                    return;

                // The grid always gets the full column count, even for a short row, so a short
                // last row keeps the widths of full rows unless an expand mode changes them.
                var columns = Math.Max(1, _owner.FlowDesiredColumnCount);
                for (var i = 0; i < columns; i++)
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = ColumnWidth(i, row.Count, columns) });

                for (var i = 0; i < row.Count; i++)
                {
                    var item = row[i];
                    // A DataTemplateSelector picks a template per item and is given the list as
                    // its container.
                    var template = _owner.FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, _owner) : _owner.FlowColumnTemplate;
                    var content = template?.CreateContent();
                    // With no template, or one yielding neither a View nor a ViewCell, the item's
                    // ToString text is shown in a plain Label.
                    var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    // Each view gets its own recogniser capturing its own item, so a tap reports
                    // that item, not the row.
                    tap.Tapped += (s, e) => _owner.OnItemTapped(item);
                    view.GestureRecognizers.Add(tap);
                    _grid.Children.Add(view, i, 0);
                }
            }

            /// <summary>
            /// Example with 4 columns and a last row of 2 items: First gives column 0 a 3* width
            /// and column 1 a 1* width, and the empty columns get 0. Last instead gives the 3*
            /// width to column 1 and 1* to column 0. Full rows, and the None mode, keep every
            /// column at 1*.
            /// </summary>
            private GridLength ColumnWidth(int index, int itemCount, int columns)
            {
                switch (_owner.FlowColumnExpand)
                {
                    case FlowColumnExpand.First when itemCount < columns:
                        return index == 0 ? new GridLength(columns - itemCount + 1, GridUnitType.Star) : (index < itemCount ? GridLength.Star : new GridLength(0));
                    case FlowColumnExpand.Last when itemCount < columns:
                        return index == itemCount - 1 ? new GridLength(columns - itemCount + 1, GridUnitType.Star) : (index < itemCount ? GridLength.Star : new GridLength(0));
                    // The proportional modes share the row among the items present, so 2 items in
                    // 4 columns get 1* each and each takes half the width.
                    case FlowColumnExpand.Proportional:
                    case FlowColumnExpand.ProportionalFirst:
                    case FlowColumnExpand.ProportionalLast:
                        return index < itemCount ? GridLength.Star : new GridLength(0);
                    default:
                        return GridLength.Star;
                }
            }
        }
    }
}

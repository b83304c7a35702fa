/*
 * Shows one item of ItemsSource at a time as the view's Content and moves between items with swipe
 * gestures. Swipes, a bound Position, or a new ItemsSource or ItemTemplate all end in
 * ShowPosition. ShowPosition walks the sequence to the current index and either shows the item
 * directly when it is a View, or builds a view from the template and binds it to the item.
 * Position changes raise PositionSelected, and swipes raise Scrolled just before. Each lookup and
 * each count enumerates the source from its start.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace VelbeRa.Controls.CarouselView
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public enum ScrollDirection
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// Carries the Position value that has just been set.
    /// </summary>
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    /// <summary>A swipe in progress: how far (0-100 %) and which way.</summary>
    public class ScrolledEventArgs : EventArgs
    {
        public double NewValue { get; set; }

        public ScrollDirection Direction { get; set; }
    }

    /// <summary>
    /// Pages through ItemsSource one item at a time (views are shown as they are, other items
    /// through ItemTemplate). Position is the page shown; setting it, or a swipe reported by the
    /// renderer, raises PositionSelected.
    /// </summary>
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl),
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl),
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        /// <summary>
        /// TwoWay, so a swipe that sets Position flows back to a bound view-model property. Only a
        /// real change runs OnPositionChanged.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged((int)n));

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);

        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselViewControl), true);

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public CarouselViewControl()
        {
            // Adds one recogniser per direction; OnSwiped drops those across the orientation.
            foreach (var direction in new[] { SwipeDirection.Left, SwipeDirection.Right, SwipeDirection.Up, SwipeDirection.Down })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction };
                swipe.Swiped += (s, e) => OnSwiped(e.Direction);
                GestureRecognizers.Add(swipe);
            }
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }

        /// <summary>Reports a swipe in progress (called by the renderer).</summary>
        public void SendScrolled(double percentage, ScrollDirection direction) =>
            Scrolled?.Invoke(this, new ScrolledEventArgs { NewValue = percentage, Direction = direction });

        /// <summary>
        /// A swipe along the orientation moves to the next page (left/up) or the previous one
        /// (right/down) when swiping is enabled and that page exists.
        /// </summary>
        public void OnSwiped(SwipeDirection direction)
        {
            // A swipe across the orientation, e.g. Up on a horizontal carousel, is ignored, and so
            // is any swipe while IsSwipeEnabled is false.
            var horizontal = direction == SwipeDirection.Left || direction == SwipeDirection.Right;
            if (!IsSwipeEnabled || horizontal != (Orientation == CarouselViewOrientation.Horizontal))
                return;

            var forward = direction == SwipeDirection.Left || direction == SwipeDirection.Up;
            // Example: with 3 items at Position 2, a Left swipe targets 3, which is out of range,
            // so the carousel stays on the last page. A Right swipe at 0 targets -1 and is ignored
            // the same way.
            var target = Position + (forward ? 1 : -1);
            if (target < 0 || target >= Count)
                return;

            // A fixed 50 % is reported because the recogniser only reports a finished swipe, not
            // its progress. The swipe direction maps one to one onto ScrollDirection.
            SendScrolled(50, direction == SwipeDirection.Left ? ScrollDirection.Left
                : direction == SwipeDirection.Right ? ScrollDirection.Right
                : direction == SwipeDirection.Up ? ScrollDirection.Up : ScrollDirection.Down);
            // Setting Position shows the page and raises PositionSelected through the property's
            // changed callback.
            Position = target;
        }

        private int Count
        {
            get
            {
                // Counts by enumerating because ItemsSource is only an IEnumerable; a null source
                // counts as zero.
                var count = 0;
                if (ItemsSource != null)
                    foreach (var _ in ItemsSource)
                        count++;
                return count;
            }
        }

        private void OnPositionChanged(int position)
        {
            // The page is replaced before PositionSelected is raised, so handlers already see the
            // new Content.
            ShowPosition();
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
        }

        private void ShowPosition()
        {
            object item = null;
            var index = 0;
            // A negative Position, or one past the end, leaves item null, and Content is cleared
            // below.
            if (ItemsSource != null)
                foreach (var candidate in ItemsSource)
                {
                    if (index++ == Position)
                    {
                        item = candidate;
                        break;
                    }
                }

            // Views among the items are shown as they are, with no template and no BindingContext
            // set.
            if (item is View view)
            {
                Content = view;
                return;
            }

            // A DataTemplateSelector chooses the template for this item; a plain DataTemplate is
            // used as it is.
            var template = ItemTemplate is DataTemplateSelector selector && item != null ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = item == null ? null : template?.CreateContent();
            // A template may yield a View or a ViewCell; a ViewCell contributes its View.
            var itemView = content as View ?? (content as ViewCell)?.View;
            if (itemView != null)
                itemView.BindingContext = item;
            Content = itemView;
        }
    }
}

/*
 * A StackLayout that creates one child view per item of ItemsSource. It subscribes to the
 * collection's change events when the collection supports them. Every change (items, template,
 * separator color or a collection event) goes through UpdateItems, which rebuilds all children
 * from scratch, either at once or queued to the main thread. OnMeasure then caps the requested
 * height at MaximumHeight.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts
{
    /// <summary>
    /// A StackLayout that repeats ItemTemplate (or a selector's pick) for each item of
    /// ItemsSource, with an optional separator line between items and a maximum height.
    /// </summary>
    public class ForceStack : StackLayout
    {
        /// <summary>
        /// The callback receives both the old and the new collection so that the change-event
        /// subscription can move from one to the other.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ForceStack),
            propertyChanged: (b, o, n) => ((ForceStack)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ForceStack),
            propertyChanged: (b, o, n) => ((ForceStack)b).UpdateItems());

        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ForceStack), Color.Transparent,
            propertyChanged: (b, o, n) => ((ForceStack)b).UpdateItems());

        /// <summary>
        /// This has no change callback, so switching it takes effect only at the next rebuild.
        /// </summary>
        public static readonly BindableProperty UseAsyncDataBindingProperty = BindableProperty.Create(nameof(UseAsyncDataBinding), typeof(bool), typeof(ForceStack), false);

        /// <summary>
        /// Infinity, the default, means no cap. A change only invalidates the measure, and the
        /// children are not rebuilt.
        /// </summary>
        public static readonly BindableProperty MaximumHeightProperty = BindableProperty.Create(nameof(MaximumHeight), typeof(double), typeof(ForceStack), double.PositiveInfinity,
            propertyChanged: (b, o, n) => ((ForceStack)b).InvalidateMeasure());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        /// <summary>Builds the item views after the current UI work instead of at once.</summary>
        public bool UseAsyncDataBinding
        {
            get => (bool)GetValue(UseAsyncDataBindingProperty);
            set => SetValue(UseAsyncDataBindingProperty, value);
        }

        public double MaximumHeight
        {
            get => (double)GetValue(MaximumHeightProperty);
            set => SetValue(MaximumHeightProperty, value);
        }

        /// <summary>Rebuilds the children from ItemsSource.</summary>
        public void UpdateItems()
        {
            // Each call queues its own full rebuild, so several quick changes in async mode lead
            // to several rebuilds, with the last one winning.
            if (UseAsyncDataBinding)
                Device.BeginInvokeOnMainThread(BuildChildren);
            else
                BuildChildren();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            // If the content wants 500 and MaximumHeight is 300, the request becomes 300 at the
            // same width, while the minimum size is passed through unchanged.
            if (size.Request.Height <= MaximumHeight)
                return size;

            return new SizeRequest(new Size(size.Request.Width, MaximumHeight), size.Minimum);
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // The replaced collection is unsubscribed, so its later changes no longer rebuild this
            // stack.
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsChanged;

            UpdateItems();
        }

        /// <summary>
        /// Every kind of change, from one add to a reset, rebuilds the whole list rather than
        /// patching single children.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateItems();

        private void BuildChildren()
        {
            // A null ItemsSource returns before Clear, so the children built from the previous
            // source remain.
            if (ItemsSource == null)
                return;

            Children.Clear();
            var first = true;
            foreach (var item in ItemsSource)
            {
                // Separators go only between items, so 3 items give 5 children. Setting
                // SeparatorColor to Transparent turns them off.
                if (!first && SeparatorColor != Color.Transparent)
                    Children.Add(new BoxView { HeightRequest = 1, Color = SeparatorColor });
                first = false;

                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template?.CreateContent();
                // With no template, or a template that yields neither a View nor a ViewCell, the
                // item is shown as a Label with its ToString text, which is empty for a null item.
                var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}

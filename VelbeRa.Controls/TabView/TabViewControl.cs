/*
 * Keeps a horizontal header strip and a content host in step with ItemSource and SelectedTabIndex.
 * Assigning ItemSource moves subscriptions to the new list and its tabs. It then runs
 * ShowSelectedTab, which sets each tab's IsCurrent, shows the current tab's Content and rebuilds
 * the headers. A header tap calls SetPosition, which sets SelectedTabIndex; the change callback
 * calls ShowSelectedTab with the old index, and that call raises PositionChanged. Every style
 * property and header-related tab change rebuilds the whole strip from scratch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace VelbeRa.Controls.TabView
{
    /// <summary>
    /// A strip of tab headers over a content area: tapping a header (or setting
    /// SelectedTabIndex) makes that tab current and shows its Content.
    /// </summary>
    public class TabViewControl : ContentView
    {
        /// <summary>
        /// The callback receives both lists so it can unhook the old one before hooking the new
        /// one.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IList<TabItem>), typeof(TabViewControl),
            propertyChanged: (b, o, n) => ((TabViewControl)b).OnItemSourceChanged((IList<TabItem>)o, (IList<TabItem>)n));

        /// <summary>
        /// Two-way, so taps update the bound value. The callback passes the old index so
        /// PositionChanged fires only on a real change. Values are not range-checked; an
        /// out-of-range index leaves no tab current and the content area empty.
        /// </summary>
        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(nameof(SelectedTabIndex), typeof(int), typeof(TabViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabViewControl)b).ShowSelectedTab((int)o));

        /// <summary>
        /// All appearance properties share one change callback that rebuilds the header strip.
        /// </summary>
        public static readonly BindableProperty HeaderBackgroundColorProperty = StyleProperty(nameof(HeaderBackgroundColor), typeof(Color), Color.Transparent);
        public static readonly BindableProperty HeaderTabTextColorProperty = StyleProperty(nameof(HeaderTabTextColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty HeaderSelectionTabTextColorProperty = StyleProperty(nameof(HeaderSelectionTabTextColor), typeof(Color), Color.Black);
        public static readonly BindableProperty HeaderSelectionUnderlineColorProperty = StyleProperty(nameof(HeaderSelectionUnderlineColor), typeof(Color), Color.Black);
        public static readonly BindableProperty HeaderSelectionUnderlineThicknessProperty = StyleProperty(nameof(HeaderSelectionUnderlineThickness), typeof(double), 2d);
        public static readonly BindableProperty HeaderTabTextFontSizeProperty = StyleProperty(nameof(HeaderTabTextFontSize), typeof(double), 14d);
        public static readonly BindableProperty HeaderTabTextFontFamilyProperty = StyleProperty(nameof(HeaderTabTextFontFamily), typeof(string), null);
        public static readonly BindableProperty HeaderTabTextFontAttributesProperty = StyleProperty(nameof(HeaderTabTextFontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty HeaderTabMargineProperty = StyleProperty(nameof(HeaderTabMargine), typeof(Thickness), new Thickness(0));
        /// <summary>
        /// The converter receives HeaderText, target type string, a null parameter and a null
        /// culture. A result that is not a string falls back to the raw text.
        /// </summary>
        public static readonly BindableProperty TabItemHeaderConverterProperty = StyleProperty(nameof(TabItemHeaderConverter), typeof(IValueConverter), null);

        /// <summary>
        /// Sits inside a horizontal ScrollView, so many tabs scroll sideways rather than squeezing
        /// together.
        /// </summary>
        private readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        /// <summary>
        /// FillAndExpand lets the content take the height left under the header strip.
        /// </summary>
        private readonly ContentView _contentHost = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };

        /// <summary>
        /// The argument is the new SelectedTabIndex.
        /// </summary>
        public event EventHandler<int> PositionChanged;

        public TabViewControl()
        {
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Content = _headers },
                    _contentHost
                }
            };
        }

        public TabViewControl(IList<TabItem> tabItems, int selectedTabIndex = 0) : this()
        {
            // ItemSource is still null here, so this change marks no tab. Setting ItemSource next
            // then applies the chosen index to the real tabs in one pass.
            SelectedTabIndex = selectedTabIndex;
            ItemSource = tabItems;
        }

        public IList<TabItem> ItemSource
        {
            get => (IList<TabItem>)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public int SelectedTabIndex
        {
            get => (int)GetValue(SelectedTabIndexProperty);
            set => SetValue(SelectedTabIndexProperty, value);
        }

        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }
        public Color HeaderTabTextColor { get => (Color)GetValue(HeaderTabTextColorProperty); set => SetValue(HeaderTabTextColorProperty, value); }
        public Color HeaderSelectionTabTextColor { get => (Color)GetValue(HeaderSelectionTabTextColorProperty); set => SetValue(HeaderSelectionTabTextColorProperty, value); }
        public Color HeaderSelectionUnderlineColor { get => (Color)GetValue(HeaderSelectionUnderlineColorProperty); set => SetValue(HeaderSelectionUnderlineColorProperty, value); }
        public double HeaderSelectionUnderlineThickness { get => (double)GetValue(HeaderSelectionUnderlineThicknessProperty); set => SetValue(HeaderSelectionUnderlineThicknessProperty, value); }
        public double HeaderTabTextFontSize { get => (double)GetValue(HeaderTabTextFontSizeProperty); set => SetValue(HeaderTabTextFontSizeProperty, value); }
        public string HeaderTabTextFontFamily { get => (string)GetValue(HeaderTabTextFontFamilyProperty); set => SetValue(HeaderTabTextFontFamilyProperty, value); }
        public FontAttributes HeaderTabTextFontAttributes { get => (FontAttributes)GetValue(HeaderTabTextFontAttributesProperty); set => SetValue(HeaderTabTextFontAttributesProperty, value); }
        public Thickness HeaderTabMargine { get => (Thickness)GetValue(HeaderTabMargineProperty); set => SetValue(HeaderTabMargineProperty, value); }
        public IValueConverter TabItemHeaderConverter { get => (IValueConverter)GetValue(TabItemHeaderConverterProperty); set => SetValue(TabItemHeaderConverterProperty, value); }

        /// <summary>Makes the tab at position current (positions count every tab, hidden ones too).</summary>
        public void SetPosition(int position) => SelectedTabIndex = position;

        private static BindableProperty StyleProperty(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(TabViewControl), defaultValue, propertyChanged: (b, o, n) => ((TabViewControl)b).BuildHeaders());

        private void OnItemSourceChanged(IList<TabItem> oldItems, IList<TabItem> newItems)
        {
            // Unhooks the old collection and each old tab, so a replaced list no longer drives
            // this control.
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnTabsChanged;
            if (oldItems != null)
                foreach (var tab in oldItems)
                    tab.PropertyChanged -= OnTabPropertyChanged;

            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnTabsChanged;

            // OnTabsChanged ignores both arguments, so a null event args is fine here. This call
            // hooks the new tabs and refreshes the view.
            OnTabsChanged(this, null);
        }

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var tab in Tabs)
            {
                // Removing before adding keeps one subscription per tab, even though this loop
                // runs on every collection change.
                tab.PropertyChanged -= OnTabPropertyChanged;
                tab.PropertyChanged += OnTabPropertyChanged;
            }

            // Passing -1 refreshes the view without raising PositionChanged. SelectedTabIndex
            // itself is kept, so removing an earlier tab shifts which tab is current. For example,
            // with index 2, removing tab 0 makes the tab formerly at 3 current.
            ShowSelectedTab(-1);
        }

        private void OnTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that alter header text or visibility rebuild the strip. A Content change
            // replaces the shown view only for the current tab. IsCurrent changes are ignored here
            // because ShowSelectedTab rebuilds the headers itself.
            if (e.PropertyName == nameof(TabItem.IsHidden) || e.PropertyName == nameof(TabItem.HeaderText) || e.PropertyName == nameof(TabItem.SubHeaderText))
                BuildHeaders();
            else if (e.PropertyName == nameof(TabItem.Content) && ((TabItem)sender).IsCurrent)
                _contentHost.Content = ((TabItem)sender).Content;
        }

        /// <summary>
        /// Treating a null ItemSource as empty lets every loop skip a null check.
        /// </summary>
        private IList<TabItem> Tabs => ItemSource ?? (IList<TabItem>)Array.Empty<TabItem>();

        private void ShowSelectedTab(int oldIndex)
        {
            var tabs = Tabs;
            // When the index is in range, exactly one tab is current; otherwise none is.
            for (var i = 0; i < tabs.Count; i++)
                tabs[i].IsCurrent = i == SelectedTabIndex;

            // Out-of-range indexes show nothing. For example, index 5 with 3 tabs sets the content
            // to null.
            var current = SelectedTabIndex >= 0 && SelectedTabIndex < tabs.Count ? tabs[SelectedTabIndex] : null;
            _contentHost.Content = current?.Content;
            BuildHeaders();

            // Refresh calls pass -1 and never raise the event; a real change from a valid old
            // index does.
            if (oldIndex >= 0 && oldIndex != SelectedTabIndex)
                PositionChanged?.Invoke(this, SelectedTabIndex);
        }

        private void BuildHeaders()
        {
            if (_headers == null)
                return;

            _headers.BackgroundColor = HeaderBackgroundColor;
            // Headers are never patched. The old cells and their tap recognizers are dropped and
            // new ones are made.
            _headers.Children.Clear();
            var tabs = Tabs;
            for (var i = 0; i < tabs.Count; i++)
            {
                var tab = tabs[i];
                // A hidden tab gets no cell but keeps its index, so taps on later headers still
                // map to positions in ItemSource.
                if (tab.IsHidden)
                    continue;

                // A fresh copy per iteration lets each tap closure keep its own position.
                // Capturing i directly would share one variable, which ends at tabs.Count.
                var index = i;
                var text = TabItemHeaderConverter?.Convert(tab.HeaderText, typeof(string), null, null) as string ?? tab.HeaderText;
                var header = new StackLayout
                {
                    Spacing = 0,
                    Margin = HeaderTabMargine,
                    BackgroundColor = tab.CellBackgroundColor,
                    Children =
                    {
                        new Label
                        {
                            Text = text,
                            TextColor = tab.IsCurrent ? HeaderSelectionTabTextColor : HeaderTabTextColor,
                            FontSize = HeaderTabTextFontSize,
                            FontFamily = HeaderTabTextFontFamily,
                            FontAttributes = HeaderTabTextFontAttributes,
                            Padding = new Thickness(8, 6)
                        }
                    }
                };
                // The sub-header is drawn at 0.8 of the font size, so 14 gives 11.2. It always
                // uses the unselected text colour.
                if (!string.IsNullOrEmpty(tab.SubHeaderText))
                    header.Children.Add(new Label { Text = tab.SubHeaderText, FontSize = HeaderTabTextFontSize * 0.8, TextColor = HeaderTabTextColor, HorizontalTextAlignment = TextAlignment.Center });
                // Every cell gets an underline, but it has zero height and is hidden unless the
                // tab is current.
                header.Children.Add(new BoxView
                {
                    HeightRequest = tab.IsCurrent ? HeaderSelectionUnderlineThickness : 0,
                    Color = HeaderSelectionUnderlineColor,
                    IsVisible = tab.IsCurrent
                });
                // A tap sets SelectedTabIndex, and the change callback then rebuilds the strip,
                // replacing this very cell.
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SetPosition(index)) });
                _headers.Children.Add(header);
            }
        }
    }
}

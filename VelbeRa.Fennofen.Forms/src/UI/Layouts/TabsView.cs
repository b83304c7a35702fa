/*
 * Renders a horizontal, scrollable row of tab headers above the content of one tab. Render
 * rebuilds the whole header row whenever the tab list, the current tab or ChildItemsCounter
 * changes. Hidden tabs are skipped everywhere through VisibleTabs. A header tap goes through
 * SelectTab, which sets the two-way CurrentTab so the owner sees it, then runs SwitchTabCommand.
 * Setting CurrentTab triggers Render, which also writes IsCurrent onto every visible TabItem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using VelbeRa.Controls.TabView;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Layouts
{
    /// <summary>
    /// A row of tab headers above the content of the current tab. Tapping a header makes its tab
    /// current and runs SwitchTabCommand with it; the current tab's header shows ChildItemsCounter.
    /// </summary>
    public class TabsView : ContentView
    {
        /// <summary>
        /// Only assigning a list calls OnItemSourceChanged; adding or removing tabs in the same
        /// list does not re-render.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(IList<TabItem>), typeof(TabsView), null,
                propertyChanged: (b, o, n) => ((TabsView)b).OnItemSourceChanged());

        public static readonly BindableProperty CurrentTabProperty =
            BindableProperty.Create(nameof(CurrentTab), typeof(TabItem), typeof(TabsView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabsView)b).OnCurrentTabChanged());

        public static readonly BindableProperty SwitchTabCommandProperty =
            BindableProperty.Create(nameof(SwitchTabCommand), typeof(ICommand), typeof(TabsView));

        public static readonly BindableProperty ChildItemsCounterProperty =
            BindableProperty.Create(nameof(ChildItemsCounter), typeof(string), typeof(TabsView), null,
                propertyChanged: (b, o, n) => ((TabsView)b).Render());

        public static readonly BindableProperty IsTopSeparatorVisibleProperty =
            BindableProperty.Create(nameof(IsTopSeparatorVisible), typeof(bool), typeof(TabsView), true,
                propertyChanged: (b, o, n) => ((TabsView)b)._separator.IsVisible = (bool)n);

        private readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 16 };
        private readonly ContentView _body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly BoxView _separator = new BoxView { HeightRequest = 1, Color = Color.LightGray };

        public TabsView()
        {
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    _separator,
                    new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _headers },
                    _body
                }
            };
        }

        public IList<TabItem> ItemSource
        {
            get => (IList<TabItem>)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public TabItem CurrentTab
        {
            get => (TabItem)GetValue(CurrentTabProperty);
            set => SetValue(CurrentTabProperty, value);
        }

        public ICommand SwitchTabCommand
        {
            get => (ICommand)GetValue(SwitchTabCommandProperty);
            set => SetValue(SwitchTabCommandProperty, value);
        }

        public string ChildItemsCounter
        {
            get => (string)GetValue(ChildItemsCounterProperty);
            set => SetValue(ChildItemsCounterProperty, value);
        }

        public bool IsTopSeparatorVisible
        {
            get => (bool)GetValue(IsTopSeparatorVisibleProperty);
            set => SetValue(IsTopSeparatorVisibleProperty, value);
        }

        /// <summary>
        /// A null ItemSource gives no tabs instead of throwing.
        /// </summary>
        private IEnumerable<TabItem> VisibleTabs => ItemSource?.Where(t => !t.IsHidden) ?? Enumerable.Empty<TabItem>();

        private void OnItemSourceChanged()
        {
            // Keeps the current tab while the new list still contains it, hidden or not; otherwise
            // it picks the first visible tab, or null when there is none. Setting CurrentTab
            // already renders, so Render can run twice here.
            if (CurrentTab == null || ItemSource?.Contains(CurrentTab) != true)
                CurrentTab = VisibleTabs.FirstOrDefault();
            Render();
        }

        private void OnCurrentTabChanged() => Render();

        /// <summary>The tab shown: the current one, or the first while none is current.</summary>
        private TabItem ShownTab => CurrentTab ?? VisibleTabs.FirstOrDefault();

        /// <summary>Makes the tab current and tells the owner.</summary>
        public void SelectTab(TabItem tab)
        {
            if (tab == null)
                return;

            CurrentTab = tab;
            // CurrentTab is set first, so the command sees the header already switched. The
            // command also runs when the tapped tab was already current.
            if (SwitchTabCommand?.CanExecute(tab) == true)
                SwitchTabCommand.Execute(tab);
        }

        private void Render()
        {
            _headers.Children.Clear();
            foreach (var tab in VisibleTabs)
            {
                // Rewritten on every render. If the shown tab is hidden, no header is marked, but
                // its content is still shown below.
                tab.IsCurrent = tab == ShownTab;
                // Example: the current tab "Tasks" with ChildItemsCounter "3" shows "Tasks (3)".
                // Another tab with SubHeaderText "5" shows "Docs (5)", and a tab with neither
                // shows just its HeaderText.
                var counter = tab.IsCurrent && !string.IsNullOrEmpty(ChildItemsCounter) ? ChildItemsCounter : tab.SubHeaderText;
                var header = new Label
                {
                    Text = string.IsNullOrEmpty(counter) ? tab.HeaderText : $"{tab.HeaderText} ({counter})",
                    AutomationId = "AutomationId_Tab_" + tab.HeaderText,
                    FontAttributes = tab.IsCurrent ? FontAttributes.Bold : FontAttributes.None,
                    Padding = new Thickness(0, 8)
                };
                // Each tap command captures this tab.
                var tapped = tab;
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectTab(tapped)) });
                _headers.Children.Add(header);
            }

            // Without a tab the body content becomes null and the body stays empty.
            _body.Content = ShownTab?.Content;
        }
    }
}

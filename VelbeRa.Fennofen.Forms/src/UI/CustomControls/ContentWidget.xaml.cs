/*
 * A Xamarin.Forms search view that pairs a text entry and a clear button with a result list. Each
 * edit toggles the clear button and forwards the raw TextChangedEventArgs to
 * EntryFilteringCommand, and the bound consumer is expected to answer by replacing ItemsSource.
 * Each new ItemsSource then decides whether the no-results label shows, judged against SearchText
 * at that moment. LoadMoreCommand, ItemTappedCommand and CanLoadMore are stored here but not read
 * by this code.
 */
using System;
using System.Collections;
using System.Windows.Input;
using LocalizationResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentWidget : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(ContentWidget),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var contentWidget = bindable as ContentWidget;

                // A value that is not an IList, or is null, gives a null count, and null > 0 is
                // false, so it counts as empty. For example, SearchText "abc" with a new list of 0
                // items shows the label, while null or empty SearchText hides it whatever the list
                // holds.
                if (!((newValue as IList)?.Count > 0) && !string.IsNullOrEmpty(contentWidget.SearchText))
                {
                    contentWidget.NoSearchResultsLabel.IsVisible = true;
                }
                else
                {
                    contentWidget.NoSearchResultsLabel.IsVisible = false;
                }
            });
        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(
            nameof(LoadMoreCommand),
            typeof(ICommand),
            typeof(ContentWidget),
            null,
            BindingMode.OneWay);
        public ICommand LoadMoreCommand
        {
            get => (ICommand) GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(
            nameof(ItemTappedCommand),
            typeof(ICommand),
            typeof(ContentWidget),
            null,
            BindingMode.OneWay);
        public ICommand ItemTappedCommand
        {
            get => (ICommand) GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public static readonly BindableProperty EntryFilteringCommandProperty = BindableProperty.Create(
            nameof(EntryFilteringCommand),
            typeof(ICommand),
            typeof(ContentWidget),
            null,
            BindingMode.OneWay);
        public ICommand EntryFilteringCommand
        {
            get => (ICommand) GetValue(EntryFilteringCommandProperty);
            set => SetValue(EntryFilteringCommandProperty, value);
        }

        /// <summary>
        /// TwoWay so a value written inside the control can flow back to the binding source; the
        /// ItemsSource callback reads it without watching it for changes.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(
            nameof(SearchText),
            typeof(string),
            typeof(ContentWidget),
            null,
            BindingMode.TwoWay);
        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        /// <summary>
        /// Defaults to true, so paging is on until a binding or the control sets it false.
        /// </summary>
        public static readonly BindableProperty CanLoadMoreProperty = BindableProperty.Create(
            nameof(CanLoadMore),
            typeof(bool),
            typeof(ContentWidget),
            true,
            BindingMode.TwoWay);
        public bool CanLoadMore
        {
            get => (bool) GetValue(CanLoadMoreProperty);
            set => SetValue(CanLoadMoreProperty, value);
        }

        public ContentWidget()
        {
            InitializeComponent();

            this.SearchEntry.TextChanged += OnTextChanged;
            // Sets the starting visibility, since text present before the handler was attached
            // raised no TextChanged here.
            this.ClearSearchFieldButton.IsVisible = !string.IsNullOrEmpty(this.SearchEntry.Text);
        }

        void OnTextChanged(object newValue, TextChangedEventArgs e)
        {
            ClearSearchFieldButton.IsVisible = !string.IsNullOrEmpty(e.NewTextValue);

            // With no command bound, typing only toggles the clear button.
            if (EntryFilteringCommand != null)
            {
                EntryFilteringCommand.Execute(e);
            }
        }

        void ClearSearchFieldButton_Clicked(object sender, EventArgs e)
        {
            // Clearing goes through the Entry's text, so the TextChanged handler does the hiding
            // and filtering instead of this method.
            this.SearchEntry.Text = String.Empty;
        }
    }
}

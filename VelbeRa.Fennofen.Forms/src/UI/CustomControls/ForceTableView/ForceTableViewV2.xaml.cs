/*
 * A reusable list control whose appearance and behaviour are driven entirely by bindable
 * properties: a page binds an item collection, an empty flag, a height, a hierarchy switch, an
 * empty-state text and six commands, all in one-way mode, so values flow from the binding source
 * into the control and never back. The constructor builds the layout from the companion XAML,
 * which also supplies the FlatListView element. Destroy is the one piece of logic: the owner calls
 * it when the control is being torn down, so that loading cells can release their resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LocalizationResources;
using VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceTableViewV2 : ContentView
    {
        /// <summary>
        /// Defaults to a shared empty sequence rather than null, so reading ItemsSource before a
        /// page binds anything yields an enumerable that can be iterated without a null check.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
            typeof(IEnumerable), typeof(ForceTableViewV2), Enumerable.Empty<object>(), BindingMode.OneWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// A separate flag supplied by the binding source; the control does not compute it from
        /// ItemsSource, so the page must keep the two consistent.
        /// </summary>
        public static readonly BindableProperty ItemsSourceIsEmptyProperty = BindableProperty.Create(
            "ItemsSourceIsEmpty", typeof(bool), typeof(ForceTableViewV2), null, BindingMode.OneWay);

        public bool ItemsSourceIsEmpty
        {
            get => (bool)GetValue(ItemsSourceIsEmptyProperty);
            set => SetValue(ItemsSourceIsEmptyProperty, value);
        }

        public static readonly BindableProperty ListHeightRequestProperty = BindableProperty.Create(
            "ListHeightRequest", typeof(double), typeof(ForceTableViewV2), null, BindingMode.OneWay);

        public double ListHeightRequest
        {
            get => (double)GetValue(ListHeightRequestProperty);
            set => SetValue(ListHeightRequestProperty, value);
        }

        /// <summary>
        /// Defaults to true, so a control placed without this binding behaves as hierarchical.
        /// </summary>
        public static readonly BindableProperty HasHierarchyProperty = BindableProperty.Create("HasHierarchy",
            typeof(bool),
            typeof(ForceTableViewV2), true, BindingMode.OneWay);

        public bool HasHierarchy
        {
            get => (bool)GetValue(HasHierarchyProperty);
            set => SetValue(HasHierarchyProperty, value);
        }

        /// <summary>
        /// The three group commands and the three item commands below are only stored here; the
        /// ICommand instances belong to the binding source, which decides what each tap does.
        /// </summary>
        public static readonly BindableProperty GroupExpansionIconTappedCommandProperty = BindableProperty.Create(
            "GroupExpansionIconTappedCommand", typeof(ICommand), typeof(ForceTableViewV2), null,
            BindingMode.OneWay);

        public ICommand GroupExpansionIconTappedCommand
        {
            get => (ICommand)GetValue(GroupExpansionIconTappedCommandProperty);
            set => SetValue(GroupExpansionIconTappedCommandProperty, value);
        }

        public static readonly BindableProperty GroupLabelTappedCommandProperty = BindableProperty.Create(
            "GroupLabelTappedCommand", typeof(ICommand), typeof(ForceTableViewV2), null, BindingMode.OneWay);

        public ICommand GroupLabelTappedCommand
        {
            get => (ICommand)GetValue(GroupLabelTappedCommandProperty);
            set => SetValue(GroupLabelTappedCommandProperty, value);
        }

        public static readonly BindableProperty GroupSelectionIconTappedCommandProperty = BindableProperty.Create(
            "GroupSelectionIconTappedCommand", typeof(ICommand), typeof(ForceTableViewV2), null,
            BindingMode.OneWay);

        public ICommand GroupSelectionIconTappedCommand
        {
            get => (ICommand)GetValue(GroupSelectionIconTappedCommandProperty);
            set => SetValue(GroupSelectionIconTappedCommandProperty, value);
        }

        public static readonly BindableProperty ItemExpansionIconTappedCommandProperty = BindableProperty.Create(
            "ItemExpansionIconTappedCommand", typeof(ICommand), typeof(ForceTableViewV2), null,
            BindingMode.OneWay);

        public ICommand ItemExpansionIconTappedCommand
        {
            get => (ICommand)GetValue(ItemExpansionIconTappedCommandProperty);
            set => SetValue(ItemExpansionIconTappedCommandProperty, value);
        }

        public static readonly BindableProperty ItemLabelTappedCommandProperty = BindableProperty.Create(
            "ItemLabelTappedCommand", typeof(ICommand), typeof(ForceTableViewV2), null, BindingMode.OneWay);

        public ICommand ItemLabelTappedCommand
        {
            get => (ICommand)GetValue(ItemLabelTappedCommandProperty);
            set => SetValue(ItemLabelTappedCommandProperty, value);
        }

        /// <summary>
        /// Paging is driven by the binding source, which receives this command and appends the next
        /// page of items to the bound collection.
        /// </summary>
        public static readonly BindableProperty LoadNextItemsPageCommandProperty = BindableProperty.Create(
            "LoadNextItemsPageCommand", typeof(ICommand), typeof(ForceTableViewV2), null, BindingMode.OneWay);

        public ICommand LoadNextItemsPageCommand
        {
            get => (ICommand)GetValue(LoadNextItemsPageCommandProperty);
            set => SetValue(LoadNextItemsPageCommandProperty, value);
        }

        /// <summary>
        /// The default text is read from the resources once, when this static field is initialized,
        /// so a later culture change does not alter the default; binding EmptyStateLabelText
        /// overrides it.
        /// </summary>
        public static readonly BindableProperty EmptyStateLabelTextProperty = BindableProperty.Create(
            "EmptyStateLabelText", typeof(string), typeof(ForceTableViewV2), AppResources.NothingFoundWithSearch,
            BindingMode.OneWay);

        public string EmptyStateLabelText
        {
            get => (string)GetValue(EmptyStateLabelTextProperty);
            set => SetValue(EmptyStateLabelTextProperty, value);
        }
        
        public ForceTableViewV2()
        {
            // Must run first, because it creates the named elements such as FlatListView that
            // Destroy depends on.
            InitializeComponent();
        }

        public void Destroy()
        {
            // TemplatedItems holds the cells the list has created from its templates, so only
            // those cells are visited.
            foreach (var item in FlatListView.TemplatedItems)
            {
                // Only cells of type LoadingItemTemplate have their own Destroy called; every
                // other cell is left unchanged.
                if (item is LoadingItemTemplate loadingItemTemplate)
                    loadingItemTemplate.Destroy();
            }
        }
    }
}

/*
 * A list view that shows a TreeViewNode tree by binding its items to the root's flattened list of
 * visible nodes. It forwards tap and long-press to the root, which expands or collapses nodes by
 * editing that list in place.
 */
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.UI.CustomControls;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree
{
    public class TreeView : FennofenListView
    {
        /// <summary>
        /// A new DataSource swaps ItemsSource to that root's FlatList. Because the list is
        /// observable, later expand and collapse edits appear without rebinding, and a null source
        /// clears the items.
        /// </summary>
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource),
            typeof(TreeViewNode),
            typeof(TreeView),
            defaultValue: new TreeViewNode(),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) =>
        ((TreeView)bindable).ItemsSource = (newValue as TreeViewNode)?.FlatList);

        public TreeViewNode DataSource
        {
            get { return GetValue(DataSourceProperty) as TreeViewNode; }
            set { SetValue(DataSourceProperty, value); }
        }

        public TreeView() : base(ListViewCachingStrategy.RecycleElement)
        {
            SeparatorVisibility = SeparatorVisibility.None;
            HasUnevenRows = true;
            ItemTemplate = new QuestionCellDataTemplateSelector();
            SelectionMode = ListViewSelectionMode.None;
            SeparatorColor = Color.Transparent;
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Marshalled to the main thread because toggling edits the bound FlatList. The node must
        /// come from DataSource's FlatList.
        /// </summary>
        public void OnNodeClick(object sender, TreeViewNode node)
        {
            Device.BeginInvokeOnMainThread(() => { DataSource.ToggleNode(node); });
        }

        /// <summary>
        /// A long press expands or collapses the tapped node's whole sibling group rather than one
        /// node.
        /// </summary>
        public void OnNodeLongPress(object sender, TreeViewNode node)
        {
            Device.BeginInvokeOnMainThread(() => { DataSource.ToggleSiblingNodes(node); });
        }
    }
}

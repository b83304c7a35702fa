/*
 * A code-built cell for a topic row: a horizontal StackLayout holding an icon label and a bold
 * title label, all bound to a TreeViewNode binding context. Two private one-way converters turn
 * the node's IsExpanded flag into a glyph and its integer Margin into a left-only Thickness.
 * Indentation by depth therefore comes entirely from the node's Margin value.
 */
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree.Templates
{
    /// <summary>Row of a topic in the audit question tree: its title, indented by depth, with an expand/collapse icon.</summary>
    public class ParentNodeTemplate : FennofenBaseCell
    {
        public ParentNodeTemplate()
        {
            // The fixed width gives both glyphs the same slot, so titles start at the same offset.
            var icon = new Label { WidthRequest = 20, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Label.TextProperty, nameof(TreeViewNode.IsExpanded),
                converter: new ExpandIconConverter());
            var title = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, nameof(TreeViewNode.DisplayTitle));
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8, 12), Children = { icon, title } };
            row.SetBinding(AutomationIdProperty, nameof(TreeViewNode.AutomationId));
            // The bound Margin integer sets only the left edge of the row.
            row.SetBinding(View.MarginProperty, nameof(TreeViewNode.Margin), converter: new LeftMarginConverter());
            View = row;
        }

        private class ExpandIconConverter : IValueConverter
        {
            /// <summary>
            /// Only a boxed true gives the expanded glyph; false, null or a non-bool value gives
            /// the collapsed one.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is true ? VelberaFontGlyphs.ItemExpandedIcon : VelberaFontGlyphs.ItemCollapsedIcon;

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new System.NotSupportedException();
        }

        private class LeftMarginConverter : IValueConverter
        {
            /// <summary>
            /// Example: 24 gives Thickness(24, 0, 0, 0). Anything that is not an int, including
            /// null, gives no indent.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                new Thickness(value is int left ? left : 0, 0, 0, 0);

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new System.NotSupportedException();
        }
    }
}

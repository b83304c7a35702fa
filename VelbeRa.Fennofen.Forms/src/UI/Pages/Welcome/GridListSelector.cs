/*
 * Picks the tile template for each grid item: bookmarks get a bookmark column template, shortcuts
 * a shortcut column template, and any other item a loading tile. The overlay text colour is chosen
 * from the binding context of the container and then passed into whichever template is created.
 */
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.CustomControls.TileTemplates;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.Welcome
{
    /// <summary>
    /// Grid List Selector
    /// </summary>
    public class GridListSelector : DataTemplateSelector
    {
        /// <summary>
        /// Color of overlay text
        /// </summary>
        public Color TextColor { get; set; }

        /// <summary>
        /// Override of select template.
        /// </summary>
        /// <param name="item">Tile data</param>
        /// <param name="container">Tile container</param>
        /// <returns>Data template</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // TextColor stays default until it is first set here, so the colour is chosen on the
            // first call and then reused for every later tile of this selector.
            if (TextColor.IsDefault)
            {
                // A container bound to the workspace cover view model gets the ActionColor
                // resource; any other binding context gets GoldenrodColor.
                if (((container as View).BindingContext is WorkspaceCoverPageViewModel))
                {
                    TextColor = ((Color)Application.Current.Resources["ActionColor"]);
                }
                else
                {
                    TextColor = ((Color)Application.Current.Resources["GoldenrodColor"]);
                }
            }

            if (item is Bookmark)
            {
                var template = new DataTemplate(typeof(BookmarkListColumnItemTemplate));
                template.SetValue(BookmarkListColumnItemTemplate.LabelColorProperty, TextColor);
                template.SetValue(BookmarkListColumnItemTemplate.IconColorProperty, TextColor);
                return template;
            }
            else if (item is Shortcut)
            {
                // Only the label colour is applied to shortcut tiles; bookmark tiles also get the
                // icon colour.
                var template = new DataTemplate(typeof(ShortcutListColumnItemTemplate));
                template.SetValue(ShortcutListColumnItemTemplate.LabelColorProperty, TextColor);
                return template;
            }
            else
            {
                // Anything that is neither a Bookmark nor a Shortcut, including null, falls
                // through to the loading tile.
                var template = new DataTemplate(typeof(LoadingTileTemplate));
                template.SetValue(LoadingTileTemplate.LabelColorProperty, TextColor);
                return template;
            }
        }
    }
}

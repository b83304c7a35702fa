/*
 * Picks the cell template for each search result by the item's exact runtime type, and falls back
 * to the regular item template for any type not in the map.
 */
using System;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The templates are built once per selector, so repeated calls hand back the same
        /// DataTemplate instances instead of new ones.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Type, DataTemplate> _dataTemplates =
            new System.Collections.Generic.Dictionary<Type, DataTemplate>
                {
                    { typeof(ListItemViewModel), new DataTemplate(typeof(ItemTemplate)) },
                    { typeof(LoadingItemViewModel), new DataTemplate(typeof(LoadingItemTemplate)) },
                };

        protected override DataTemplate OnSelectTemplate(
            object item, BindableObject container)
        {
            // The lookup uses GetType, so a subclass of a mapped view model is not matched and
            // gets the default.
            if (_dataTemplates.TryGetValue(
                item.GetType(), out var template))
            {
                return template;
            }

            // Return a default.
            return _dataTemplates[typeof(ListItemViewModel)];
        }
    }
}

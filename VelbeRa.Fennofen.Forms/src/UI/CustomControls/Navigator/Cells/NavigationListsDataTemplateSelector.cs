/*
 * Chooses a DataTemplate for a navigation menu item by its runtime type: on UWP it returns a view
 * template, on other platforms a view-cell template. Both mappings are static dictionaries shared
 * by every selector instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

//descriptive definitions of the data templates
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells
{

    public class NavigationListsDataTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// On UWP each item type maps to a view rather than a cell.
        /// </summary>
        private static readonly Dictionary<Type, DataTemplate> ViewDataTemplates = new Dictionary<Type, DataTemplate>()
        {
            { typeof(NavigationMenuGroupCollection), new DataTemplate(typeof(VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP.NavigationGroupListView)) },
            { typeof(NavigationMenuSmartListItemViewModel), new DataTemplate(typeof(VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP.NavigationSmartListView)) },
            { typeof(NavigationMenuListItemViewModel), new DataTemplate(typeof(VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP.NavigationListView)) },
        };
        /// <summary>
        /// Holds the same three keys as ViewDataTemplates, mapped to cells for platforms other than
        /// UWP.
        /// </summary>
        private static readonly Dictionary<Type, DataTemplate> ViewCellDataTemplates = new Dictionary<Type, DataTemplate>()
        {
            { typeof(NavigationMenuGroupCollection), new DataTemplate(typeof(NavigationGroupListViewCell)) },
            { typeof(NavigationMenuSmartListItemViewModel), new DataTemplate(typeof(NavigationSmartListViewCell)) },
            { typeof(NavigationMenuListItemViewModel), new DataTemplate(typeof(NavigationListViewCell)) },
        };

        public static void Init()
        {
        }

        /// <summary> Method for choosing a right datatemplate based on an item.
        /// <PARAM name="item"> Item for which a DataTemplate is selected </PARAM></summary>
        /// <returns>The data template for the correct object type </returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The lookup needs the exact runtime type, so a subclass of a mapped type makes the
            // indexer throw KeyNotFoundException; a null item throws here.
            var type = item.GetType();
            if (Device.RuntimePlatform== "UWP")
            {
                return ViewDataTemplates[type];
            }
            return ViewCellDataTemplates[type];
        }
    }
}

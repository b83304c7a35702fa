/*
 * Picks the cell template for each list item from a fixed table keyed by the item's exact runtime
 * type, and throws for any type not in the table.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.ViewCells;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView
{
    /// <summary>
    /// Custom template that chooses all different type of cell template
    /// </summary>
    public class ForceTableViewDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The lookup uses the exact runtime type, so a subclass of a listed type finds no
            // template, and a null item throws from GetType before the lookup runs.
            if (_dataTemplates.TryGetValue(item.GetType(), out DataTemplate template))
            {
                return template;
            }

            // There is no fallback template, so a new item type must be added to the table below.
            throw new InvalidCastException(GetType().Name + ": No data template can be matched.");
        }

        #region Templates
        /// <summary>
        /// Built once per selector instance and reused for every item. The group key is the closed
        /// type ForceTableGroupModel&lt;IPickerValue&gt;, so groups with other type arguments don't
        /// match. Two item types share PickerValueViewCell.
        /// </summary>
        readonly Dictionary<Type, DataTemplate> _dataTemplates = new Dictionary<Type, DataTemplate>
        {
            { typeof(ForceTableGroupModel<IPickerValue>), new DataTemplate(typeof(ForceTableGroupViewCell)) },
            { typeof(PickerValueModelCore), new DataTemplate(typeof(PickerValueViewCell)) },
            { typeof(ListItemViewModel), new DataTemplate(typeof(PickerValueViewCell)) },
            { typeof(LoadMoreModel), new DataTemplate(typeof(LoadMoreViewCell)) },
            { typeof(LoadingItemViewModel), new DataTemplate(typeof(LoadingItemTemplate)) },
        };
        #endregion
    }
}

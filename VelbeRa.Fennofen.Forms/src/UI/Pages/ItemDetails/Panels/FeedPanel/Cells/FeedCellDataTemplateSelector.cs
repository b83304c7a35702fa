/*
 * Chooses the cell template for each feed entry by looking up the entry's runtime type in a shared
 * static dictionary, falling back to a plain cell.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells
{
    public class FeedCellDataTemplateSelector : DataTemplateSelector
    {
        public static void Init()
        {
            
        }
        
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The key is the exact runtime type, so a subclass of a listed attachment type misses
            // here, and a null item throws on GetType.
            if (DataTemplates.TryGetValue(item.GetType(), out var value))
            {
                return value;
            }

            // Any unmatched type, for example a plain string, gets the template registered under
            // UnknownProperty.
            return DataTemplates[typeof(UnknownProperty)];
        }
        
        /// <summary>
        /// One template per type, shared by every selector instance.
        /// </summary>
        static readonly Dictionary<Type, DataTemplate> DataTemplates = new Dictionary<Type, DataTemplate>
        {
            { typeof(VelbeRa.Fennofen.Core.Models.ImageAttachment), new DataTemplate(typeof(ImageViewCell)) },
            { typeof(VelbeRa.Fennofen.Core.Models.FileAttachment), new DataTemplate(typeof(FileViewCell)) },
            { typeof(VelbeRa.Fennofen.Core.Models.CommentAttachment), new DataTemplate(typeof(CommentViewCell)) },
            { typeof(UnknownProperty), new DataTemplate(typeof(ViewCell)) }
        };
    }
}

/*
 * Chooses the view cell template for each property model shown in a list. A static table, built
 * once for the type, maps each model class to a template of its cell. Selection looks up the
 * item's runtime type in that table and falls back to the unknown-property cell when no entry
 * matches.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    public class PropertyCellDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Keys are compared by exact type, so a subclass of a listed model has no entry of its own
        /// and gets the fallback. The template instances here are shared by every selector instance
        /// and reused on every lookup.
        /// </summary>
        private static readonly Dictionary<System.Type, DataTemplate> _dataTemplates = new Dictionary<System.Type, DataTemplate>
        {
            {typeof(LabelProperty), new DataTemplate(typeof(LabelPropertyViewCell))},
            {typeof(UnknownProperty), new DataTemplate(typeof(UnknownPropertyViewCell))},
            {typeof(TextProperty), new DataTemplate(typeof(TextPropertyViewCell))},
            {typeof(NumberProperty), new DataTemplate(typeof(NumberPropertyViewCell))},
            {typeof(DateProperty), new DataTemplate(typeof(DatePropertyViewCell))},
            {typeof(TimeProperty), new DataTemplate(typeof(TimePropertyViewCell))},
            {typeof(CheckBoxProperty), new DataTemplate(typeof(CheckBoxPropertyViewCell))},
            {typeof(SingleSelectProperty), new DataTemplate(typeof(SingleSelectPropertyViewCell))},
            {typeof(MultiSelectProperty), new DataTemplate(typeof(MultiSelectPropertyViewCell))},
            {typeof(ToggleButtonProperty), new DataTemplate(typeof(ToggleButtonPropertyViewCell))},
            {typeof(SignatureProperty), new DataTemplate(typeof(SignaturePropertyViewCell))},
            {typeof(MapProperty), new DataTemplate(typeof(MapPropertyViewCell))},
            {typeof(LocationProperty), new DataTemplate(typeof(LocationPropertyViewCell))},
            {typeof(AttachmentsProperty), new DataTemplate(typeof(AttachmentsViewCell))},
            {typeof(ActionButtonsProperty), new DataTemplate(typeof(ActionButtonsPropertyViewCell))},
            {typeof(ItemRelationProperty), new DataTemplate(typeof(ItemRelationViewCell))},
            {typeof(InlineChildProperty), new DataTemplate(typeof(InlineChildViewCell))},
            {typeof(RtfProperty), new DataTemplate(typeof(RtfPropertyViewCell))},
            {typeof(TagsProperty), new DataTemplate(typeof(TagPropertyViewCell))}
        };

        public static void Init()
        {
                
        }
        /// <summary>
        /// Called for each bound item; the item must not be null, since GetType is called on it.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (_dataTemplates.TryGetValue(item.GetType(), out var dataTemplate))
            {
                return dataTemplate;
            }

            // For example, an item whose type is not listed in the table lands here and shows as
            // an UnknownPropertyViewCell.
            return _dataTemplates[typeof(UnknownProperty)];
        }
    }
}

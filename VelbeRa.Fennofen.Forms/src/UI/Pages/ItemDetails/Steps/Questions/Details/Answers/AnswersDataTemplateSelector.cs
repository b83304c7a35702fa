/*
 * Picks the Xamarin.Forms view template for an answer from the exact runtime type of the bound
 * item. Types with no entry fall back to the unknown-answer template. The templates live in a
 * static table, so items of the same kind share one template.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    public class AnswersDataTemplateSelector : DataTemplateSelector
    {
        public static void Init()
        {
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // GetType matches exact types only, so a subclass of a mapped property type is not
            // found and gets the fallback. A null item throws here.
            if (DataTemplates.TryGetValue(item.GetType(), out var template))
            {
                return template;
            }
            // This key is always in the table, so the fallback cannot miss.
            return DataTemplates[typeof(UnknownProperty)];
        }

        /// <summary>
        /// Each entry maps a property model type to a template built from its answer view type.
        /// </summary>
        private static readonly Dictionary<Type, DataTemplate> DataTemplates = new Dictionary<Type, DataTemplate>
        {
            { typeof(UnknownProperty), new DataTemplate(typeof(UnknownAnswerTemplate)) },
            { typeof(TextProperty), new DataTemplate(typeof(TextAnswerTemplate)) },
            { typeof(NumberProperty), new DataTemplate(typeof(NumberAnswerTemplate)) },
            { typeof(DateProperty), new DataTemplate(typeof(DateAnswerTemplate)) },
            { typeof(TimeProperty), new DataTemplate(typeof(TimeAnswerTemplate)) },
            { typeof(CheckBoxProperty), new DataTemplate(typeof(CheckBoxAnswerTemplate)) },
            { typeof(SingleSelectProperty), new DataTemplate(typeof(SingleSelectAnswerTemplate)) },
            { typeof(MultiSelectProperty), new DataTemplate(typeof(MultiSelectAnswerTemplate)) } ,
            { typeof(ToggleButtonProperty), new DataTemplate(typeof(ToggleButtonAnswerTemplate)) },
            { typeof(TagsProperty), new DataTemplate(typeof(TagsAnswerTemplate)) },
        };
    }
}

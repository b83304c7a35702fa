/*
 * Chooses which cell layout a question list shows for each row. Each row item is expected to be a
 * tree node: parent nodes share one parent-node template, and leaf nodes are matched by the exact
 * runtime type of their Data against a static type-to-template map. Items that are not tree nodes,
 * or whose data type has no entry, fall back to the unknown-question cell.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree.Templates;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    public class QuestionCellDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Held per selector instance and returned for every parent node, so all parent rows share
        /// this one template.
        /// </summary>
        private readonly DataTemplate _parentTemplate = new DataTemplate(typeof(ParentNodeTemplate));

        /// <summary>
        /// Shared by all selector instances; keys are exact runtime types, so a subclass of a
        /// listed type finds no entry here.
        /// </summary>
        private static readonly Dictionary<System.Type, DataTemplate> _dataTemplates =
            new Dictionary<System.Type, DataTemplate>
            {
                [typeof(LabelProperty)] = new DataTemplate(typeof(LabelPropertyViewCell)),
                [typeof(UnknownAuditQuestion)] = new DataTemplate(typeof(UnknownQuestionViewCell)),
                [typeof(TextAuditQuestion)] = new DataTemplate(typeof(TextQuestionViewCell)),
                [typeof(NumberAuditQuestion)] = new DataTemplate(typeof(NumberQuestionViewCell)),
                [typeof(DateAuditQuestion)] = new DataTemplate(typeof(DateQuestionViewCell)),
                [typeof(TimeAuditQuestion)] = new DataTemplate(typeof(TimeQuestionViewCell)),
                [typeof(CheckBoxAuditQuestion)] = new DataTemplate(typeof(CheckBoxQuestionViewCell)),
                [typeof(SingleSelectAuditQuestion)] = new DataTemplate(typeof(SingleSelectQuestionViewCell)),
                [typeof(MultiSelectAuditQuestion)] = new DataTemplate(typeof(MultiSelectQuestionViewCell)),
                [typeof(ToggleButtonAuditQuestion)] = new DataTemplate(typeof(ToggleButtonQuestionViewCell)),
                [typeof(EmptyQuestion)] = new DataTemplate(typeof(EmptyQuestionViewCell))
            };

        public static void Init()
        {
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other item type skips both checks and reaches the fallback.
            if (item is TreeViewNode n)
            {
                if (n.IsParent)
                {
                    return _parentTemplate;
                }

                // Data must be non-null, since GetType is called on it directly.
                if (_dataTemplates.TryGetValue(n.Data.GetType(), out DataTemplate dt))
                {
                    return dt;
                }

            }
            // For example, a leaf whose Data has a type not listed in the map ends here and gets
            // the unknown-question cell.
            return _dataTemplates[typeof(UnknownAuditQuestion)];
        }
    }
}

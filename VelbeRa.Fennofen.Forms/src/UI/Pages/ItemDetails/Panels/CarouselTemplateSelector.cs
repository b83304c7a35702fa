/*
 * Chooses the view a carousel builds for each item by comparing the item's exact runtime type with
 * three view model types, and falls back to the feed panel view for any other type.
 */
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepWiseControl;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels
{
    /// <summary>
    /// Class to provide a way to a carousel to know wich view connects with which viewmodel.
    /// </summary>
    public class CarouselTemplateSelector : DataTemplateSelector
    {
        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
#pragma warning disable 618
            // This is the default for unmatched types, including subclasses of the listed view
            // models, because the checks below compare exact types rather than using is.
            DataTemplate dataTemplate = new DataTemplate(typeof(FeedPanelView));
#pragma warning restore 618
            // These are separate ifs rather than else-ifs, but each compares against a different
            // exact type, so at most one of them matches.
            if (item.GetType() == typeof(StepProgressControlViewModel))
            {
                dataTemplate = new DataTemplate(typeof(StepProgressControlView));
            }

            if (item.GetType() == typeof(StepWiseControlViewModel))
            {
                dataTemplate = new DataTemplate(typeof(StepWiseControlView));
            }

            if (item.GetType() == typeof(ItemDetailsPageViewModel))
            {
#pragma warning disable 618
                dataTemplate = new DataTemplate(typeof(FeedPanelView));
#pragma warning restore 618
            }


            return dataTemplate;
        }
    }
}

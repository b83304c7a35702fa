/*
 * Chooses each step's indicator template: complete if finished, current if its title matches the
 * control's current step, otherwise incomplete.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs.IndicatorTemplates
{
    using Steps;
    using Xamarin.Forms;

    public class StepIndicatorDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            StepProgressControlViewModel viewModel = ((View)container).BindingContext as StepProgressControlViewModel;
            StepItemViewModel stepVm               = (StepItemViewModel)item;

            // Checked first, so a finished step that is also current shows as complete.
            if (stepVm.IsComplete)
            {
                return new DataTemplate(typeof(CompleteStepTemplate));
            }

            // Matches by title, not reference, so any step sharing the current step's title shows
            // as current.
            if (stepVm.Title == viewModel.CurrentStep?.Title)
            {
                return new DataTemplate(typeof(CurrentStepTemplate));
            }

            return new DataTemplate(typeof(IncompleteStepTemplate));
        }
    }
}

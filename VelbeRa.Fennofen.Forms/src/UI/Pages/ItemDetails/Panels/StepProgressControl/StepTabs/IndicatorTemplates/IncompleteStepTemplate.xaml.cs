/*
 * Code-behind for a XAML-defined content view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs.IndicatorTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncompleteStepTemplate : ContentView
    {
        public IncompleteStepTemplate()
        {
            // Builds the child elements declared in the view's XAML.
            InitializeComponent();
        }
    }
}

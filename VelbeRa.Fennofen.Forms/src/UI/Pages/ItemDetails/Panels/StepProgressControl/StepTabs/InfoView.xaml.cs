/*
 * Code-behind for a XAML-defined content view whose construction only loads its compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : ContentView
    {
        public InfoView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Defines a tab panel on top of TabsView whose layout lives in XAML, which is compiled at build
 * time and loaded by the constructor.
 */
using VelbeRa.Fennofen.Forms.UI.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralTabPanel : TabsView
    {
        public GeneralTabPanel()
        {
            InitializeComponent();
        }
    }
}

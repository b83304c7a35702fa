using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    /// <summary>A child-items tab: the search/create header above the web list of the parent's child records.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChildListView : ContentView
    {
        public ChildListView()
        {
            InitializeComponent();
        }
    }
}

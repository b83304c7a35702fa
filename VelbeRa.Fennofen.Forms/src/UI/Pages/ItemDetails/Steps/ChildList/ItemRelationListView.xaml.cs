using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    /// <summary>An item-relation tab: the web list of the records the field relates to.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemRelationListView : ContentView
    {
        public ItemRelationListView()
        {
            InitializeComponent();
        }
    }
}

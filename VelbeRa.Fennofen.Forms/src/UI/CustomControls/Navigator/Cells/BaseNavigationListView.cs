using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells
{
    /// <summary>Container of a navigator row; the row's views and their resources go inside it.</summary>
    public class BaseNavigationListView : ContentView
    {
    }
}

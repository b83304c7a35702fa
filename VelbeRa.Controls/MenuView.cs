using VelbeRa.Controls.Utils.SizeUtils;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>A side panel that slides over the page edge it is aligned to; as wide as the side navigator.</summary>
    public class MenuView : ContentView
    {
        public MenuView()
        {
            BackgroundColor = Color.White;
            WidthRequest = SizeUtils.CalculateNavigatorWidth();
            VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}

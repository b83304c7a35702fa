/*
 * Code-behind for a Xamarin.Forms cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileViewCell : ViewCell
    {
        public FileViewCell()
        {
            // Loads the views declared in the XAML; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}

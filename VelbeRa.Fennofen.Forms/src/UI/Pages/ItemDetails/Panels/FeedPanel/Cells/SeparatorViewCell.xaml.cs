/*
 * A list cell whose displayed view is defined entirely by its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeparatorViewCell : ViewCell
    {
        public SeparatorViewCell()
        {
            // Applies the compiled XAML; without it the cell shows none of its markup.
            InitializeComponent();
        }
    }
}

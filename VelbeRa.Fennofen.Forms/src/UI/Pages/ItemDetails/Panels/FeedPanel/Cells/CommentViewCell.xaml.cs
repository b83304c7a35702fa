/*
 * Code-behind for a XAML-defined cell whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentViewCell
    {
        /// <summary>
        /// InitializeComponent, generated from the XAML, builds the cell's layout.
        /// </summary>
        public CommentViewCell()
            => this.InitializeComponent();
    }
}

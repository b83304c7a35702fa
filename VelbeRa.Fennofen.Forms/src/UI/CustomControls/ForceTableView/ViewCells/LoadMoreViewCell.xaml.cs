/*
 * A list cell built on FennofenBaseCell whose layout lives in the paired XAML, compiled ahead of
 * time.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadMoreViewCell : FennofenBaseCell
    {
        public LoadMoreViewCell()
        {
            // Builds the XAML-declared elements; named children are null until this runs.
            InitializeComponent();
        }
    }
}

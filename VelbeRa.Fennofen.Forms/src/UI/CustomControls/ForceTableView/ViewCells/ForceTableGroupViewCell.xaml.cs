/*
 * Code-behind for a group cell in the force table view, whose layout comes from XAML compiled at
 * build time.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceTableGroupViewCell : FennofenBaseCell
    {
        public ForceTableGroupViewCell()
        {
            // Creates the elements declared in the XAML markup; without this call they never
            // exist.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a cell whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterButtonPropertyViewCell : FennofenBaseCell
    {
        public FilterButtonPropertyViewCell()
        {
            // Builds the XAML-declared content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

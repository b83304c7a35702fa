/*
 * Code-behind for a FennofenBaseCell whose constructor only loads its compiled XAML layout, adding
 * no further behavior.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePropertyViewCell : FennofenBaseCell
    {
        public TimePropertyViewCell()
        {
            InitializeComponent();
        }
    }
}

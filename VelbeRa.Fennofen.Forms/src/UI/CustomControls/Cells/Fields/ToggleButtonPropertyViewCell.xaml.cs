/*
 * Code-behind for a FennofenBaseCell that loads its compiled XAML layout and re-measures itself on
 * iOS after each binding-context change.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleButtonPropertyViewCell : FennofenBaseCell
    {
        public ToggleButtonPropertyViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Called after the base handler, so the row is sized from the newly bound values.
                ForceUpdateSize();
            }
        }
    }
}

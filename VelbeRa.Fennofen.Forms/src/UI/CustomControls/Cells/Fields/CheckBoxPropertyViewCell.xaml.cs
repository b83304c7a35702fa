/*
 * Code-behind for a cell whose toggle handler shows content at full opacity when switched on and
 * half opacity when off.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBoxPropertyViewCell : FennofenBaseCell
    {
        public CheckBoxPropertyViewCell()
        {
            InitializeComponent();
        }

        private void Btn_OnToggled(object sender, ToggledEventArgs e)
        {
            // The cast throws if the handler is attached to anything other than a ContentButton.
            var view = (VelbeRa.Controls.ContentButton)sender;

            // A button without content has nothing to fade.
            if (view.Content == null)
                return;

            view.Content.Opacity = ((bool)e.Value) ? 1.0 : 0.5;
        }
    }
}

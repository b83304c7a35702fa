/*
 * Hides the label text and the second dotted shape, and drops the grid's minimum height to 1, when
 * LabelText.Title is null or empty; otherwise it shows both with a minimum height of 52.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelPropertyViewCell : FennofenBaseCell
    {
        public LabelPropertyViewCell()
        {
            InitializeComponent();
            CheckContent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Runs again after the base call, because a new binding context can change the title.
            CheckContent();
        }

        private void CheckContent()
        {
            if (string.IsNullOrEmpty(LabelText.Title))
            {
                LabelText.IsVisible = false;
                SecondDottedShapeView.IsVisible = false;
                ContainerGrid.MinimumHeightRequest = 1;
                return;
            }

            LabelText.IsVisible = true;
            SecondDottedShapeView.IsVisible = true;
            ContainerGrid.MinimumHeightRequest = 52;
        }
    }
}

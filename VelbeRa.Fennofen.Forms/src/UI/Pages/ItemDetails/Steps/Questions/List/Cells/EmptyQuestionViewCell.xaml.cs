/*
 * Reserves blank space in a list: each time the cell appears, its EmptySpaceBox is sized to half
 * of Core.Config.DisplayScreenHeight.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyQuestionViewCell : CustomControls.Cells.FennofenBaseCell
    {
        public EmptyQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set on each appearance, so it follows the current value; a height of 800 gives 400.
            EmptySpaceBox.HeightRequest = Core.Config.DisplayScreenHeight / 2;
        }
    }
}

/*
 * A list cell for a toggle-button question that, whenever its binding context changes, offsets its
 * frame's left margin by the bound tree node's margin.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleButtonQuestionViewCell : CustomControls.Cells.FennofenBaseCell
    {
        public ToggleButtonQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var itemViewModel = this.BindingContext as TreeViewNode;

            // When the context is null or not a TreeViewNode, the frame keeps whatever margin it
            // already had.
            if (itemViewModel != null)
            {
                // The left edge adds 10 to the node's margin, so a node margin of 20 gives a left
                // of 30, with 10 at the top and right and 0 at the bottom.
                Frame.Margin = new Thickness(itemViewModel.Margin+10, 10, 10, 0);
            }
        }
    }
}

/*
 * List cell that, each time its binding context becomes a tree node, indents its frame by that
 * node's margin.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberQuestionViewCell : FennofenBaseCell
    {
        public NumberQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is Tree.TreeViewNode node)
            {
                // Node margin 20 gives a left inset of 30 with 10 top and right, 0 bottom; other
                // binding contexts leave the margin unchanged.
                Frame.Margin = new Thickness(node.Margin + 10, 10, 10, 0);
            }
        }
    }
}

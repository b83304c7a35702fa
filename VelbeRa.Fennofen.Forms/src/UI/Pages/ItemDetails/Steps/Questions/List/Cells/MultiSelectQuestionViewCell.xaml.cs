/*
 * Lays out a multi-select question cell, indenting its Frame by the bound tree node's Margin so
 * that deeper nodes sit further right.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectQuestionViewCell : CustomControls.Cells.FennofenBaseCell
    {
        public MultiSelectQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context leaves the Frame margin unchanged. For example, a node
            // Margin of 20 gives a left margin of 30.
            if (BindingContext is TreeViewNode node)
                Frame.Margin = new Thickness(node.Margin + 10, 10, 10, 0);
        }
    }
}

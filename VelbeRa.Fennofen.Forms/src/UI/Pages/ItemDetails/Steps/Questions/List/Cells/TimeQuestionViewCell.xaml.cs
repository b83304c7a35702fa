/*
 * Indents each time-question cell's frame by the margin of the tree node it is bound to, whenever
 * its binding context changes.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeQuestionViewCell
    {
        public TimeQuestionViewCell()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context, including null, leaves the frame's previous margin unchanged.
            if (this.BindingContext is TreeViewNode node)
            {
                // A node margin of 20 gives a left inset of 30; with top 10 and bottom 0, stacked
                // cells sit 10 apart.
                this.Frame.Margin = new Thickness(node.Margin + 10, 10, 10, 0);
            }
        }
    }
}

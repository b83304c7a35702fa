/*
 * Cell view for a question in the tree list; each time its binding context changes it shifts its
 * Frame right by the bound TreeViewNode's Margin.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionButtonsQuestionViewCell
    {
        public ActionButtonsQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context, including null, keeps the previous margin; a node Margin of 20
            // gives left 30, top 10, right 10, bottom 0.
            if (this.BindingContext is TreeViewNode treeViewNode)
                this.Frame.Margin = new Thickness(treeViewNode.Margin + 10, 10, 10, 0);
        }
    }
}

/*
 * Check-box question cell that sets its Frame's left margin from the bound TreeViewNode's Margin
 * whenever the binding context changes.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBoxQuestionViewCell
    {
        public CheckBoxQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Cells are reused, so this runs again on each rebind; a node Margin of 0 gives left
            // 10, top 10, right 10, bottom 0.
            if (this.BindingContext is TreeViewNode treeViewNode)
                this.Frame.Margin = new Thickness(treeViewNode.Margin + 10, 10, 10, 0);
        }
    }
}

/*
 * Indents this cell's frame by the bound tree node's margin whenever the binding context changes.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelectQuestionViewCell
    {
        public SingleSelectQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is TreeViewNode vm) {
                // A node margin of 20 gives left 30, top and right 10, bottom 0; other contexts
                // keep the previous margin.
                Frame.Margin = new Thickness(vm.Margin + 10, 10, 10, 0);
            }
        }
    }
}

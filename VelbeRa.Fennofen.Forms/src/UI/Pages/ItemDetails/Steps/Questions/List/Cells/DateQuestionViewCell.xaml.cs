/*
 * Builds the view cell for a date question and indents its frame by the bound tree node's margin
 * whenever the binding context changes.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateQuestionViewCell : VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.FennofenBaseCell
    {
        public DateQuestionViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var data = this.BindingContext as TreeViewNode;
            // A null or non-TreeViewNode context leaves the previous margin in place.
            if (data != null)
            {
                // For example, a node Margin of 20 gives a left margin of 30, top 10, right 10 and
                // bottom 0.
                this.Frame.Margin = new Thickness(data.Margin + 10, 10, 10, 0);
            }
        }

    }
}

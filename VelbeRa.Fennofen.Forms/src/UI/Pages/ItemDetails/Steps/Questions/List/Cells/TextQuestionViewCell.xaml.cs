/*
 * Code-behind for a list cell showing a text question: a click passes the sender and the bound
 * question's preview answer to a new BarCodeReader, and each binding change indents the cell's
 * frame by the tree node's margin.
 */
using System;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextQuestionViewCell : VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.FennofenBaseCell
    {
        public TextQuestionViewCell()
        {
            InitializeComponent();
        }

        private async void ScanButton_OnClicked(object sender, System.EventArgs e)
        {
            // The direct cast requires the event's sender to be an Editor; any other sender throws
            // InvalidCastException.
            var editor = (Xamarin.Forms.Editor) sender;
            var analyticsService = AppContainer.Resolve<IAnalytics>();
            var dialogService = AppContainer.Resolve<IDialogService>();

            var barCodeReader = new BarCodeReader(analyticsService, dialogService);

            var node = BindingContext as VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree.TreeViewNode;
            // Expects a tree node whose Data is a TextAuditQuestion; otherwise a null reference is
            // thrown here.
            var answer = (node.Data as TextAuditQuestion).PreviewAnswer;

            await barCodeReader.ReadCode(editor, answer);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Null or non-node contexts leave the frame's previous margin unchanged.
            if (this.BindingContext is VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree.TreeViewNode node)
            {
                // For example, node.Margin 20 gives left 30, top 10, right 10, bottom 0.
                Frame.Margin = new Xamarin.Forms.Thickness(node.Margin + 10, 10,10, 0);
            }
        }
    }
}

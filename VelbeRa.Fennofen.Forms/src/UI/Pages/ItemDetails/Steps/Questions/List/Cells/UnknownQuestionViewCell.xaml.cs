using System.Collections.Generic;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells
{
	/// <summary>
	/// A viewcell for an unknown "QuestionViewModel". 
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnknownQuestionViewCell : FennofenBaseCell
	{
		public UnknownQuestionViewCell()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// This method is called when the value of the binding context is changed.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Null or other binding contexts leave the previous margin unchanged.
			if (BindingContext is TreeViewNode node)
			{
				// Indents the card by tree depth: node.Margin 20 gives a left margin of 30, with
				// 10 above and right, none below.
				Frame.Margin = new Thickness(node.Margin + 10, 10, 10, 0);
			}
		}
	}
}

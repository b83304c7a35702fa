/*
 * Gives the inherited multi-select property cell a white, left-indented view for filter use.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    public class FilterMultiSelectPropertyViewCell : MultiSelectPropertyViewCell {

		public FilterMultiSelectPropertyViewCell()
        {
            if( View != null )
			{
				View.BackgroundColor = Color.White;
				// Only the left inset is 8; top, right and bottom stay 0.
				View.Margin = new Thickness (8, 0, 0, 0);
            }
        }
    }
}

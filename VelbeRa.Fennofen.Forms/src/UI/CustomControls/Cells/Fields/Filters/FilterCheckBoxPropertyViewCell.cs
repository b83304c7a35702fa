/*
 * Restyles the inherited check-box property cell for filters with a white, left-indented view.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    public class FilterCheckBoxPropertyViewCell : CheckBoxPropertyViewCell {

		public FilterCheckBoxPropertyViewCell()
        {
            if( View != null )
			{
				View.BackgroundColor = Color.White;
                // Thickness runs left, top, right, bottom, so only the left side gets 8 units.
                View.Margin = new Thickness(8, 0, 0, 0);
            }
        }
    }
}

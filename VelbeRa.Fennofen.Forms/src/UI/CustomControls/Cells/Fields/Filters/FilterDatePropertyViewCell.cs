/*
 * Gives the inherited date property cell a white background and an 8-unit left indent.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    public class FilterDatePropertyViewCell : DatePropertyViewCell {

		public FilterDatePropertyViewCell()
        {
            // The base constructor has already run; if it left View null, no styling is applied.
            if( View != null )
			{
				View.BackgroundColor = Color.White;
				View.Margin = new Thickness (8, 0, 0, 0);
            }
        }
    }
}

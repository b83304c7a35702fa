/*
 * Gives the inherited number property cell a white background and an 8-unit left margin.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
	public class FilterNumberPropertyViewCell : NumberPropertyViewCell{

		public FilterNumberPropertyViewCell ()
		{
			if (View != null) {
				View.BackgroundColor = Color.White;
				View.Margin = new Thickness (8, 0, 0, 0);
			}
		}
	}
}

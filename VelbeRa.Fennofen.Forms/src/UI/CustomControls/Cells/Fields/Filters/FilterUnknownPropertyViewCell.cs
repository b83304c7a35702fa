/*
 * Gives the inherited cell's view a white background and an 8-unit left inset.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields;

    public class FilterUnknownPropertyViewCell : UnknownPropertyViewCell
    {
        public FilterUnknownPropertyViewCell()
        {
            if (View != null)
            {
                View.BackgroundColor = Xamarin.Forms.Color.White;
                // Thickness takes left, top, right, bottom, so only the left edge is indented.
                View.Margin = new Xamarin.Forms.Thickness(8, 0, 0, 0);
            }
        }
    }
}

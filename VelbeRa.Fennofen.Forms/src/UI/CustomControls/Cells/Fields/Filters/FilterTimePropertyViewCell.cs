/*
 * Gives the inherited time cell's view a white background and an 8-unit left inset.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields;

    public class FilterTimePropertyViewCell : TimePropertyViewCell
    {
        public FilterTimePropertyViewCell() : base()
        {
            // Skipped entirely when the base constructor leaves View null.
            if (View != null)
            {
                View.BackgroundColor = Xamarin.Forms.Color.White;
                View.Margin = new Xamarin.Forms.Thickness(8, 0, 0, 0);
            }
        }
    }
}

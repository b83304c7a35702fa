/*
 * Gives the inherited text cell a white view, an 8-unit left inset and single-line text.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields.Filters
{
    using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields;

    public class FilterTextPropertyViewCell : TextPropertyViewCell
    {
        public FilterTextPropertyViewCell()
        {
            if (View != null)
            {
                View.BackgroundColor = Xamarin.Forms.Color.White;
                View.Margin = new Xamarin.Forms.Thickness(8, 0, 0, 0);
                // Inside the null check, so multi-line text stays as the base set it when no View
                // exists.
                IsMultiLineTextEnabled = false;
            }
        }
    }
}

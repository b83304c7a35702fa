namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;

    /// <summary>
    /// The class of the date property view cell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePropertyViewCell : FennofenBaseCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatePropertyViewCell"/> class.
        /// </summary>
	    public DatePropertyViewCell()
	    {
		    // Builds the XAML view; InvertBoolenConverter must be defined in an enclosing or
		    // application resource dictionary, or loading fails.
		    InitializeComponent ();
	    }
	}
}

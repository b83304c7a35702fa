/*
 * Code-behind for a XAML cell that only loads its markup-declared layout when constructed.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SingleSelectPropertyViewCell : global::VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.FennofenBaseCell
    {
        public SingleSelectPropertyViewCell()
        {
            // Must run before any XAML-named element is accessed.
            InitializeComponent();
        }
    }
}

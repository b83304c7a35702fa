/*
 * Code-behind for a view whose layout lives in the paired XAML, which the XamlCompilation
 * attribute compiles at build time.
 */
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Mvvm;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ConnectedFieldRelationPropertyCell: FennofenConnectedFieldRelationPropertyCell
    {
        
        
        public ConnectedFieldRelationPropertyCell()
        {
            // Builds the child views declared in XAML; skipping it leaves the view without its
            // declared content.
            InitializeComponent();
        }
    }
}

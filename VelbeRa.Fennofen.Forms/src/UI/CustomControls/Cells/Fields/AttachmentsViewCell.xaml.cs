/*
 * Code-behind for a cell that builds its XAML-defined content and lets its owner tear down the
 * AttachmentsField element through Destroy.
 */
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentsViewCell : FennofenBaseCell
    {
        public AttachmentsViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes teardown on to AttachmentsField; call it when the cell is no longer needed.
        /// </summary>
        public void Destroy()
        {
            AttachmentsField.Destroy();
        }
    }
}

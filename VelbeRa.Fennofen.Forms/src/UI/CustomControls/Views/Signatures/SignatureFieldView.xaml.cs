/*
 * Shows a signature field whose BindingContext must be a SignatureProperty, and hands taps on it
 * to that model's ShowSignaturePopupCommand, so the popup logic lives in the model rather than the
 * view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Views.Signatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureFieldView : ContentView
    {
        //***********************************************************************************

        public SignatureFieldView()
        {
            // the normal call, to make and draw all of the UI,
            // defined in the XAML
            InitializeComponent();
            
            // The debug rainbow flag is read once here, so changing it later does not affect views
            // already built.
            Xamarin.Forms.DebugRainbows.DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
        }

        //***********************************************************************************

        public SignatureProperty Model => (SignatureProperty) BindingContext;
        
        //***********************************************************************************

        #region SignatureField Events

        private void SignatureField_OnTapped(object sender, System.EventArgs e)
        {
            // No parameter is passed, so the command must work from its own model's state.
            this.Model.ShowSignaturePopupCommand.Execute(null);
        }

        #endregion

        //***********************************************************************************
                
    }
}

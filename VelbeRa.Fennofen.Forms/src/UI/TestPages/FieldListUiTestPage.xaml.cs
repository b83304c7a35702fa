/*
 * Sets up the page's panels after loading its XAML, then shows an alert with the outcome of each
 * script run that codeEx reports.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.UI.Layouts.Templates;
using VelbeRa.Fennofen.Forms.UI.CustomControls.DynamicCode;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldListUiTestPage : PanelPage
    {
        public FieldListUiTestPage()
        {
            InitializeComponent();

            InitPanels(1, 1, 1, true, true, true, true);

            // codeEx is created by InitializeComponent, so this subscription must come after that
            // call.
            this.codeEx.ScriptResultEvent += (o, e) =>
            {
                var title = e.HasError ? "Error" : "Script Result";
                // On error the exception message replaces StringResult.
                var msg = e.HasError ? e.Error.Message : e.StringResult;

                this.DisplayAlert(title, msg, "OK");
            };
        }
    }
}

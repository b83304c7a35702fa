/*
 * Code-behind for a XAML view that fades a toggled button's content to half opacity when it is off
 * and restores it when on.
 */
using VelbeRa.UIFramework.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class CheckBoxAnswerTemplate : ContentView
    {
        public CheckBoxAnswerTemplate()
        {
            InitializeComponent();
        }

        private void Btn_OnToggled(object sender, ToggledEventArgs e)
        {
            
            VelbeRa.Controls.ContentButton cbx = (VelbeRa.Controls.ContentButton)sender;
            // Buttons with no content have nothing to fade, so they are left as they are.
            if (cbx.Content == null)
            {
                return;
            }

            // A toggled-on value gives opacity 1, and a toggled-off value gives 0.5.
            cbx.Content.Opacity = e.Value ? 1 : 0.5;
        }
    }
}

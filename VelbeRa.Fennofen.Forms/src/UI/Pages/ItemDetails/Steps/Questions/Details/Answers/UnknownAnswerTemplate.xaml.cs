/*
 * Defines a ContentView whose content is declared in its XAML and built by the constructor's
 * InitializeComponent call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    public partial class UnknownAnswerTemplate : ContentView
    {
        public UnknownAnswerTemplate()
        {
            InitializeComponent();
        }
    }
}

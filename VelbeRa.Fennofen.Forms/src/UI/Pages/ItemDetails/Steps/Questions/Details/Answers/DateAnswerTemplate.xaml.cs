/*
 * Code-behind that only loads its compiled XAML layout in the constructor, so any behaviour of
 * this view comes from the markup.
 */
using VelbeRa.UIFramework.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateAnswerTemplate : ContentView
    {

        public DateAnswerTemplate()
        {
            InitializeComponent();
        }

      
    }
}

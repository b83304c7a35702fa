/*
 * Code-behind for an answer view whose XAML is compiled at build time rather than parsed at
 * runtime.
 */
using VelbeRa.Controls.Localization;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberAnswerTemplate
    {
        public NumberAnswerTemplate()
        {
            // Named XAML elements are unset before this call.
            InitializeComponent();
        }
    }
}

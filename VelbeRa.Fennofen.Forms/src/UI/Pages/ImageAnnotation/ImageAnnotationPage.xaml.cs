/*
 * Code-behind for a Xamarin.Forms page whose whole layout comes from its paired XAML.
 */
using VelbeRa.Fennofen.Forms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ImageAnnotation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageAnnotationPage : ContentPage
    {
        public ImageAnnotationPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}

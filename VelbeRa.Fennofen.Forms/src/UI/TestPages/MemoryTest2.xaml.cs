/*
 * Code-behind for a XAML content page whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemoryTest2 : global::Xamarin.Forms.ContentPage
    {
        public MemoryTest2()
        {
            // Builds the page from its XAML, so named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}

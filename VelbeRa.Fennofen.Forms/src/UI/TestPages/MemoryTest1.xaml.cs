/*
 * A Xamarin.Forms content page whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemoryTest1 : ContentPage
    {
        public MemoryTest1()
        {
            // Builds the XAML-declared elements; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}

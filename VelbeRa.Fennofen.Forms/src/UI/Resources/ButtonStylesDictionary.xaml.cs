/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonStylesDictionary : ResourceDictionary
    {
        public ButtonStylesDictionary()
        {
            // Fills the dictionary from its paired XAML; without this call it stays empty.
            InitializeComponent();
        }
    }
}

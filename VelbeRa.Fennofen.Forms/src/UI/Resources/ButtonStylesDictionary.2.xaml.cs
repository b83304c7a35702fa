/*
 * Code-behind for a XAML resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Resources {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ButtonStylesDictionary : ResourceDictionary {
        public ButtonStylesDictionary () {
            // Fills this dictionary from its XAML; skipping this call leaves it empty.
            InitializeComponent ();
        }
    }
}

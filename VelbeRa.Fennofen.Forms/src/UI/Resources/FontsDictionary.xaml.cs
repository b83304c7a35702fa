/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Resources {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontsDictionary : ResourceDictionary {
        public FontsDictionary() {
            // Loads the XAML-defined entries; without this call the dictionary stays empty.
            InitializeComponent() ;
        }
    }
}

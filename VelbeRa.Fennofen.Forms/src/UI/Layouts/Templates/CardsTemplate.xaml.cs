/*
 * Code-behind for a ResourceDictionary whose XAML is compiled at build time.
 */
using VelbeRa.Controls;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Layouts.Templates {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardsTemplate : ResourceDictionary {
        public CardsTemplate() {
            // Fills the dictionary from its compiled XAML; without this call it stays empty.
            InitializeComponent();
        }
    }
}

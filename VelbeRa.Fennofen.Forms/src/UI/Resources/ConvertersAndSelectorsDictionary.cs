/*
 * Resource dictionary whose entries are declared in its paired XAML; without the
 * InitializeComponent call it stays empty for key lookups.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConvertersAndSelectorsDictionary : ResourceDictionary
    {
        public ConvertersAndSelectorsDictionary()
        {
            this.InitializeComponent();
        }
    }
}

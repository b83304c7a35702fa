/*
 * Resource dictionary for colours, declared in paired XAML and compiled at build time rather than
 * parsed at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorsDictionary : ResourceDictionary
    {
        public ColorsDictionary()
        {
            InitializeComponent();
        }
    }
}

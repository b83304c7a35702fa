/*
 * Resource dictionary for card styles whose entries are loaded from its paired XAML.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Resources
{
    public partial class CardsStylesDictionary : ResourceDictionary
    {
        public CardsStylesDictionary()
        {
            InitializeComponent();
        }
    }
}

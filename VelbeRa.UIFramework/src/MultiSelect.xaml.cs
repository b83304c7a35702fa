/*
 * XAML-compiled view with no code of its own; the constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelect : ContentView
    {
        public MultiSelect()
        {
            InitializeComponent();
        }

    }
}

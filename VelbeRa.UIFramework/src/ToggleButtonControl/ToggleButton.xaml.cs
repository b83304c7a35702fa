/*
 * Defines a toggle-button content view whose constructor builds its layout from XAML compiled at
 * build time, and a converter type with no members in the parent namespace.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace VelbeRa.UIFramework.Controls
{
    public class ToggleBackgroundConverter  
    {

    }
}
namespace VelbeRa.UIFramework.Controls.ToggleButtonControl
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ToggleButton : ContentView
    {
        public ToggleButton()
        {
            // Creates the child elements declared in the markup, so it must run before any of them
            // are used.
            InitializeComponent();
        }
    }
}

/*
 * Makes a FlexButton subclass whose content comes from compiled XAML, loaded during construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VelbeRa.Controls.Flex;
using VelbeRa.Controls.Flex.Controls;


namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleAction : FlexButton
    {
        public SingleAction() : base()
        {
            // Builds the XAML-declared content; skipping it leaves the button without its markup.
            this.InitializeComponent();
        }
    }
}

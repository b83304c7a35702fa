using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VelbeRa.Controls.Flex;
using VelbeRa.Controls.Flex.Builders;
using VelbeRa.Controls.Flex.Controls;
using VelbeRa.Controls.Flex.Decorations;


namespace VelbeRa.UIFramework.Controls
{
    [XamlFilePath("Controls\\SingleAction.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleAction : FlexButton
    {
        public SingleAction() : base()
        {
            // Applies the compiled SingleAction.xaml markup, which also registers the root element
            // as Control.
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for a tab item whose content comes from its compiled XAML markup.
 */
using VelbeRa.Controls.TabView;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tab : TabItem
    {
        public Tab()
        {
            InitializeComponent();
        }
    }
}

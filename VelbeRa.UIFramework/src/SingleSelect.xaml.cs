/*
 * Code-behind that builds a control from its compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelect
    {
        public SingleSelect()
        {
            InitializeComponent();
        }
    }
}

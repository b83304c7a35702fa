/*
 * Pairs a header layout declared in XAML, compiled at build time, with the behaviour it inherits
 * from BaseHeaderView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Headers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderViewType1 : BaseHeaderView
    {
        public HeaderViewType1()
        {
            // Builds the content declared in XAML; without this call the header shows none of it.
            InitializeComponent();
        }
    }
}

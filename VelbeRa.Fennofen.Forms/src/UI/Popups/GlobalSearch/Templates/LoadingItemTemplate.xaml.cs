/*
 * Code-behind for a loading placeholder cell whose layout comes from XAML, with a hook to tear
 * down its animated stack.
 */
using VelbeRa.Controls.Layouts.AnimatedStackLayout;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingItemTemplate : FennofenBaseCell
    {
        public LoadingItemTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only forwards to AnimatedStack, which InitializeComponent sets up from the XAML.
        /// </summary>
        public void Destroy()
        {
            AnimatedStack.Destroy();
        }
    }
}

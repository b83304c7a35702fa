/*
 * A list cell that, when tapped, takes the tapped view's binding context and asks it to navigate
 * to its list by calling GoToList.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationSmartListViewCell : ViewCell
    {
        public NavigationSmartListViewCell()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var listItem = sender as View;
            // Taps from a sender that is not a View, or whose binding context is not a navigation
            // menu list item, are ignored rather than throwing.
            if (listItem == null)
                return;

            var viewModel = listItem.BindingContext as IBaseNavigationMenuListItemViewModel;
            if (viewModel == null)
                return;

            viewModel.GoToList();
        }
    }
}

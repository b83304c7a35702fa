/*
 * A list cell that passes taps to the item bound to the tapped view, telling that item's view
 * model to go to its list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationListViewCell : ViewCell
    {
        public NavigationListViewCell()
        {
            InitializeComponent();
        }
        
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Taps are ignored unless the sender is a view bound to a navigation menu item view
            // model.
            if (sender is View view &&
                view.BindingContext is IBaseNavigationMenuListItemViewModel viewModel)
            {
                viewModel.GoToList();
            }
        }
    }
}

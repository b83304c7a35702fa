/*
 * Content view whose tap handler hands navigation to the tapped view's binding context, calling
 * GoToList on it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationListView : ContentView
    {
        public NavigationListView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Taps from senders that aren't views, or from views bound to another context type, do
            // nothing.
            if (sender is View view)
            {
                if (view.BindingContext is IBaseNavigationMenuListItemViewModel viewModel)
                {
                    viewModel.GoToList();
                }
            }
        }
    }
}

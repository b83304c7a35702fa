/*
 * A XAML-compiled view whose tap handler asks the tapped element's navigation menu item view model
 * to open its list.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells.UWP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationSmartListView : ContentView
    {
        public NavigationSmartListView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Taps whose sender is not a View, or whose binding context is another type, are
            // ignored.
            if (sender is View view && view.BindingContext is IBaseNavigationMenuListItemViewModel vm)
            {
                vm.GoToList();
            }
        }
    }
}

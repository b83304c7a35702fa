/*
 * Forwards page appearing and disappearing events to the LogoViewModel bound to the logo
 * indicator, handing it the logo view stack when appearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    using VelbeRa.Fennofen.Forms.UI.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsToolbarView : ContentView
    {
        public ItemDetailsToolbarView()
        {
            InitializeComponent();
        }

        public void OnAppearing()
        {
            // Make sure we give the viewmodel all needed items to reference.
            LogoViewModel logoViewModel = (this.LogoIndicatorView.BindingContext as LogoViewModel);
            // The binding context must already be a LogoViewModel, otherwise the as cast yields
            // null and this call throws.
            logoViewModel.OnAppearing(new View[] { this.LogoIndicatorView.logoViewStack });
        }

        /// <summary>
        /// Needs the same LogoViewModel binding context as OnAppearing.
        /// </summary>
        public void OnDisappearing()
        {
            (this.LogoIndicatorView.BindingContext as LogoViewModel).OnDisappearing();
        }
    }
}

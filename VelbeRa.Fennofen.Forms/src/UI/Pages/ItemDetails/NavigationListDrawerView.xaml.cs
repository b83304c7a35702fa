/*
 * Code-behind for a drawer view that passes filter text to its view model and, on iOS, adjusts the
 * header area before layout. It also declares an event-args type that carries a page orientation.
 */
using System;
using Plugin.Connectivity.Abstractions;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationListDrawerView : ContentView
    {
        /// <summary>
        /// Because this is an expression-bodied property, the service is resolved from the
        /// container again on each access.
        /// </summary>
        private IUiManipulation PlatformSpecificUiManipulation => AppContainer.Container.Resolve<IUiManipulation>();

        public NavigationListDrawerView ()
        {
            InitializeComponent ();
        }
        
        /// <summary>
        /// Expects BindingContext to be a NavigationListsViewModel, and passes the whole event args
        /// to its FilteringCommand.
        /// </summary>
        private void OnTextChanged(object newValue, TextChangedEventArgs e)
        {
           (BindingContext as NavigationListsViewModel).FilteringCommand.Execute(e);
        }
        
        protected override async void OnSizeAllocated(double width, double height)
        {
            // The header adjustment runs on iOS in every orientation except LandscapeRight.
            if (Device.RuntimePlatform == Device.iOS && Device.Info.CurrentOrientation != DeviceOrientation.LandscapeRight)
            {
                await PlatformSpecificUiManipulation.SetPageHeaderThickness(MainContent);
            }
            // This runs after the awaited header adjustment, so on iOS the base layout waits for
            // that task.
            base.OnSizeAllocated(width, height);
        }
    }
    
    /// <summary>
    /// Immutable: the orientation is set once in the constructor and has only a getter.
    /// </summary>
    public class PageOrientationEventArgs : EventArgs
    {
        public PageOrientationEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; }
    }
}

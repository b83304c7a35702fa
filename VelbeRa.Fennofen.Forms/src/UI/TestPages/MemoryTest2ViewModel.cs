/*
 * View model for a test page that exposes a single GoBack command, which uses Prism navigation to
 * return to the page of MemoryTest1ViewModel.
 */
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    class MemoryTest2ViewModel
    {
        /// <summary>
        /// Set once in the constructor; the GoBack lambda reads it each time the command executes.
        /// </summary>
        private readonly Prism.Navigation.INavigationService _navigationService;
        /// <summary>
        /// Bindable command built in the constructor; it has no CanExecute check, so it is always
        /// enabled.
        /// </summary>
        public System.Windows.Input.ICommand GoBack { get; set; }
        
        public MemoryTest2ViewModel(IFeatureChecker featureChecker,
            IAnalytics analytics,
            ILocationService locationService,
            Prism.Navigation.INavigationService navigationService,
            IDeviceSpecificService deviceSpecificService,
            IProfileService profileService,
            IFennofenScheduler scheduler,
            IProfileLoader profileLoader,
            IProfilesDatabaseService profilesDatabaseService)
        {
            _navigationService = navigationService;
            // Assigned after the navigation field, so the field is already set before the command
            // can run.
            GoBack = new Command(() =>
            {
                _navigationService.NavigateTo<MemoryTest1ViewModel>(true);
            });

        }
    }
}

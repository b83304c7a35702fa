// Stands in for Prism.Forms' PrismApplicationBase and IPlatformInitializer: builds the container,
// runs the platform's and the app's RegisterTypes, then OnInitialized; exposes Container and
// NavigationService.
using System.Runtime.CompilerServices;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        public const string NavigationServiceName = "PageNavigationService";

        private IContainerExtension _containerExtension;
        private Page _shownPage;

        /// <summary>The running Prism application.</summary>
        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container => _containerExtension;

        protected INavigationService NavigationService { get; set; }

        protected IPlatformInitializer PlatformInitializer { get; }

        protected PrismApplicationBase() : this(null)
        {
        }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            PlatformInitializer = platformInitializer;
            ConfigureViewModelLocator();
            Initialize();
            OnInitialized();
        }

        /// <summary>View models are built by the container.</summary>
        protected virtual void ConfigureViewModelLocator() =>
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => Container.Resolve(type));

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(_containerExtension);
            PlatformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            _containerExtension.FinalizeExtension();
            // Unlike Prism, this stub sets up no module catalog and initializes no modules after
            // finalizing the container, so IModule implementations never run through it.
            NavigationService = _containerExtension.Resolve<INavigationService>(NavigationServiceName);
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            // This stub registers only these services; Prism also registers others, among them
            // IApplicationProvider, IDeviceService and the module catalog and manager.
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            containerRegistry.Register<INavigationService, PageNavigationService>();
            containerRegistry.Register<INavigationService, PageNavigationService>(NavigationServiceName);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        /// <summary>A new main page is shown as the platform shows it: the old one disappears, the
        /// new one (and its current page) appears.</summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(MainPage) || ReferenceEquals(MainPage, _shownPage)) return;
            _shownPage?.SendDisappearing();
            _shownPage = MainPage;
            _shownPage?.SendAppearing();
        }
    }
}

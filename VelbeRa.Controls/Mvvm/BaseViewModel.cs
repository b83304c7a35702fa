using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Navigation;

namespace VelbeRa.Controls.Mvvm
{
    /// <summary>
    /// View-model base driven by Prism navigation: the navigation service calls the initialise,
    /// navigated-to/from and destroy hooks, the page its appearing/disappearing hooks.
    /// </summary>
    public class BaseViewModel : ExtendedBindableBase, INavigationAware, INavigatingAware, IInitialize, IInitializeAsync, IDestructible, IPageLifecycleAware
    {
        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual Task InitializeAsync(INavigationParameters parameters)
        {
            return Task.CompletedTask;
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
    }
}

/*
 * Exposes one command that navigates from this page to the page of MemoryTest2ViewModel through
 * the injected navigation service.
 */
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Navigation;
using Xamarin.Forms;
using Prism.Mvvm;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    public class MemoryTest1ViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;

        public MemoryTest1ViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Built once in the constructor; the lambda captures the stored navigation service.
            GoToPageTwo = new Command
            (
                () =>
                {
                    _navigationService.NavigateTo<MemoryTest2ViewModel>();
                }
            );
        }

        public ICommand GoToPageTwo { get; set; }
    }
}

// Stands in for Prism.Forms' page dialog service (Prism.Services): alerts and action sheets shown
// by the page the user currently sees.
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public class PageDialogService : IPageDialogService
    {
        /// <summary>
        /// This stub has no constructor arguments and reads Application.Current directly, while
        /// Prism's service gets the application through a provider passed to its constructor.
        /// </summary>
        private static Page CurrentPage => PageUtilities.GetCurrentPage(Application.Current.MainPage);

        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            CurrentPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            CurrentPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            CurrentPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}

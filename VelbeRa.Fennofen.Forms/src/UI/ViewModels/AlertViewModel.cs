/*
 * A base page view model that keeps a dialog service and an error catcher; its constructor is
 * protected, so only derived view models can create one.
 */
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class AlertViewModel : BasePageViewModel
    {
        protected ErrorCatcher ErrorCatcher { get; }
        public IDialogService DialogService { get; }

        protected AlertViewModel(IDialogService dialogService, ErrorCatcher errorCatcher)
        {
            DialogService = dialogService;
            ErrorCatcher = errorCatcher;
        }
    }
}

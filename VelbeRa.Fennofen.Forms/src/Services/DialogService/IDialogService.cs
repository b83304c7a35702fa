/*
 * Declares the dialogs the UI awaits: plain and titled alerts, a confirmation returning a bool,
 * error and coloured message popups, and the attachment source chooser, which returns a string.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Services.DialogService
{
    /// <summary>Alerts, confirmations, coloured message popups and the attachment source chooser.</summary>
    public interface IDialogService
    {
        Task ShowAlertAsync(string title, string message, string buttonLabel);
        Task<bool> ShowConfirmAsync(string title, string message, string okLabel, string cancelLabel);
        Task ShowAlertAsync(string message, string header = "");
        Task ShowErrorAsync(string subHeader, string header = "");
        Task ShowDialogAsync(string message, Color backgroundColor, string header);
        Task<string> ShowAttachmentDialog(bool multipleAttachmentsEnabled);
    }
}

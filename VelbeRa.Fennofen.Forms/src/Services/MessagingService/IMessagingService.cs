/*
 * Declares a message level and a service contract that queues alert messages, raises
 * NewMessageReceived, keeps an optional history readable through GetAllMessages, and clears the
 * queue or history separately.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Forms.Services.MessagingService
{
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>Queue of toast messages with a history the activity center reads.</summary>
    public interface IMessagingService
    {
        event EventHandler NewMessageReceived;
        void AddMessage(AlertMessage message, bool keepInHistory = true);
        List<AlertMessage> GetAllMessages();
        void ClearMessageHistory();
        void ClearMessageQueue();
        Task CloseAlert();
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models.Notification;
using VelbeRa.Fennofen.Core.RestClient;

namespace VelbeRa.Fennofen.Core.Services.NotificationsAlertService
{
    /// <summary>The server's notifications of the signed-in user, shown in the activity center.</summary>
    public class NotificationsAlertService : INotificationsAlertService
    {
        private readonly ProfileBasedRestClient _restClient;

        public NotificationsAlertService(IProfileBasedRestClient restClient)
        {
            _restClient = (ProfileBasedRestClient)restClient;
        }

        /// <summary>The user's notifications, newest first; none while the server is out of reach (the activity center still shows the device's jobs and alerts).</summary>
        public async Task<List<NotificationModel>> GetNotifications()
        {
            try
            {
                return await _restClient.Get<List<NotificationModel>>("notifications").ConfigureAwait(false) ?? new List<NotificationModel>();
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                return new List<NotificationModel>();
            }
        }

        /// <summary>Clears the user's notifications on the server.</summary>
        public Task AcknowledgeNotifications() => _restClient.Post<object>("notifications/acknowledge", null);

        public async Task<bool> UserHasUnreadNotifications() =>
            (await _restClient.Get<UnreadNotifications>("notifications/unread").ConfigureAwait(false))?.HasUnread == true;

        public Task MarkAllNotificationsAsRead() => _restClient.Post<object>("notifications/read", null);

        public class UnreadNotifications
        {
            public bool HasUnread { get; set; }
        }
    }
}

/*
 * Shows and removes status-bar notifications through the Android compat notification manager. Show
 * registers the channel, builds a notification whose tap reopens MainActivity, and posts it under
 * the caller's id; Cancel removes the notification posted under that id.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using VelbeRa.Fennofen.Core.Services.NotificationService;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>
    /// Status-bar notifications on the app's one channel; tapping one brings the app back. A notification
    /// shown again with the same id replaces the earlier one.
    /// </summary>
    public class AndroidNotificationService : INotificationService
    {
        private const string ChannelId = "velbera_general";
        private const string ChannelName = "VelbeRa";

        public void Show(string title, string message, int id)
        {
            var context = Application.Context;
            var manager = NotificationManagerCompat.From(context);
            // The channel is registered on every call, so Show needs no setup step before it is
            // used.
            manager.CreateNotificationChannel(new NotificationChannelCompat.Builder(ChannelId, NotificationManagerCompat.ImportanceDefault)
                .SetName(ChannelName)
                .Build());

            // SingleTop brings back the running activity instead of stacking a new copy on top of
            // it.
            var open = new Intent(context, typeof(MainActivity)).SetFlags(ActivityFlags.SingleTop);
            var notification = new NotificationCompat.Builder(context, ChannelId)
                .SetSmallIcon(global::Android.Resource.Drawable.StatNotifySync)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetContentIntent(PendingIntent.GetActivity(context, id, open, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .SetAutoCancel(true)
                .Build();
            manager.Notify(id, notification);
        }

        public void Cancel(int id)
        {
            NotificationManagerCompat.From(Application.Context).Cancel(id);
        }
    }
}

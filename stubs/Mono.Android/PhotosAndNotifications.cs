// Stand-in for the Mono.Android members the Android head uses beyond the rest of this stub: picking a photo
// for a result (copies of the gallery's newest, or all its photos for a multiple pick), ClipData, status-bar notifications
// (AndroidX.Core.App, printed by the phone), pending intents, Java system properties (the host's proxy) and the
// secure setting ANDROID_ID (kept in the device's data folder). Members on the stub's own types are C# extension
// members, so that they give way to the same members added to those types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items;

        public ClipData(params Item[] items) { _items = items.ToList(); }
        public int ItemCount => _items.Count;
        public Item GetItemAt(int index) => _items[index];

        public class Item : Java.Lang.Object
        {
            public Item(Net.Uri uri) { Uri = uri; }
            public Net.Uri Uri { get; }
        }
    }

    public static class IntentExtensions
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Intent, ClipData> Clips = new System.Runtime.CompilerServices.ConditionalWeakTable<Intent, ClipData>();

        extension(Intent)
        {
            public static string ActionGetContent => "android.intent.action.GET_CONTENT";
            public static string ExtraAllowMultiple => "android.intent.extra.ALLOW_MULTIPLE";
        }

        extension(Intent intent)
        {
            /// <summary>The items of a multiple pick, as the phone's picker hands them back; null for a single item (the intent's Data).</summary>
            public ClipData ClipData { get => Clips.TryGetValue(intent, out var clip) ? clip : null; set { Clips.Remove(intent); Clips.Add(intent, value); } }
        }
    }
}

namespace Android.App
{
    public static class ActivityExtensions
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        extension(Activity activity)
        {
            /// <summary>
            /// The phone's picker answers an image GET_CONTENT with the gallery's newest photo (&lt;data&gt;/sdcard/DCIM
            /// and /Pictures), or every photo of the gallery when it allows multiple, each copied into the app's cache and
            /// handed back as a file URI; any other intent, or an empty gallery, comes back Canceled.
            /// </summary>
            public void StartActivityForResult(Intent intent, int requestCode)
            {
                var photos = intent.Action == Intent.ActionGetContent && (intent.Type ?? "").StartsWith("image/")
                    ? new[] { OS.Environment.DirectoryDcim, OS.Environment.DirectoryPictures }
                        .SelectMany(d => Directory.EnumerateFiles(OS.Environment.GetExternalStoragePublicDirectory(d).AbsolutePath, "*", SearchOption.AllDirectories))
                        .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .OrderByDescending(File.GetLastWriteTimeUtc).Take(intent.GetBooleanExtra(Intent.ExtraAllowMultiple, false) ? int.MaxValue : 1).ToList()
                    : new List<string>();
                if (photos.Count == 0)
                {
                    Application.Say($"opens {intent} for a result: nothing picked");
                    activity.DeliverActivityResult(requestCode, Result.Canceled, null);
                    return;
                }
                Application.Say("gallery: picked " + string.Join(", ", photos.Select(Path.GetFileName)));
                var uris = photos.Select(photo =>
                {
                    var copy = Path.Combine(Directory.CreateDirectory(Path.Combine(activity.CacheDir.AbsolutePath, Guid.NewGuid().ToString("N"))).FullName, Path.GetFileName(photo));
                    File.Copy(photo, copy);
                    return Net.Uri.FromFile(new Java.IO.File(copy));
                }).ToList();
                var result = new Intent().SetData(uris[0]);
                if (uris.Count > 1) result.ClipData = new ClipData(uris.Select(u => new ClipData.Item(u)).ToArray());
                activity.DeliverActivityResult(requestCode, Result.Ok, result);
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728, Immutable = 67108864 }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent) { Intent = intent; }
        public Intent Intent { get; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
    }
}

namespace AndroidX.Core.App
{
    /// <summary>The phone's status bar: shown notifications are printed and kept until cancelled.</summary>
    public class NotificationManagerCompat
    {
        public const int ImportanceDefault = 3;
        private static readonly NotificationManagerCompat Instance = new NotificationManagerCompat();
        private readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();
        private readonly HashSet<string> _channels = new HashSet<string>();

        public static NotificationManagerCompat From(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannelCompat channel) { lock (_channels) _channels.Add(channel.Id); }

        public void Notify(int id, Notification notification)
        {
            lock (_channels)
                if (!_channels.Contains(notification.ChannelId)) return;
            lock (_shown) _shown[id] = notification;
            Android.App.Application.Say($"notification {id}: {notification.Title} - {notification.Text}");
        }

        /// <summary>The notifications in the status bar, as the phone's notification shade lists them.</summary>
        public List<Notification> ActiveNotifications { get { lock (_shown) return new List<Notification>(_shown.Values); } }

        public void Cancel(int id)
        {
            bool removed;
            lock (_shown) removed = _shown.Remove(id);
            if (removed) Android.App.Application.Say($"notification {id} removed");
        }
    }

    public class NotificationChannelCompat
    {
        private NotificationChannelCompat(string id, int importance, string name) { Id = id; Importance = importance; Name = name; }
        public string Id { get; }
        public int Importance { get; }
        public string Name { get; }

        public class Builder
        {
            private readonly string _id;
            private readonly int _importance;
            private string _name;
            public Builder(string id, int importance) { _id = id; _importance = importance; }
            public Builder SetName(string name) { _name = name; return this; }
            public NotificationChannelCompat Build() => new NotificationChannelCompat(_id, _importance, _name);
        }
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification _notification;
            public Builder(Context context, string channelId) { _notification = new Notification { ChannelId = channelId }; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Notification Build() => _notification;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>ANDROID_ID is made once per device (its data folder), 16 hex digits as on a phone; other settings are unset.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                var file = Path.Combine(Android.App.Application.DataRoot, "android_id");
                lock (typeof(Secure))
                {
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Android.App.Application.DataRoot);
                        File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(file).Trim();
                }
            }
        }
    }
}

namespace Java.Lang
{
    /// <summary>java.lang.System's properties: the phone's network proxy (http.proxyHost/Port) is NetworkProxy, else the host's HTTP_PROXY.</summary>
    public static class JavaSystem
    {
        /// <summary>The proxy address set in the phone's network settings; unset, the host's HTTP_PROXY.</summary>
        public static string NetworkProxy { get; set; }

        public static string GetProperty(string key)
        {
            if (!System.Uri.TryCreate(NetworkProxy ?? System.Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "", UriKind.Absolute, out var proxy)) return null;
            return key == "http.proxyHost" ? proxy.Host : key == "http.proxyPort" ? proxy.Port.ToString() : null;
        }
    }
}

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Drawable
        {
            public const int StatNotifySync = 17301597;
        }
    }
}

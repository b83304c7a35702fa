using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Common
{
    /// <summary>
    /// App-wide settings the debug page toggles and the navigator remembers. They live in memory
    /// and are saved to the application's properties so they survive a restart.
    /// </summary>
    public static class PersistentAppContext
    {
        private const string DebugRainbowKey = "EnableDebugRainbow";
        private const string DebugCachingKey = "EnableDebugCaching";
        private const string WriteLogsKey = "WriteLogs";
        private const string EventLabelKey = "EventLabel";
        private const string SelectedListIdKey = "SelectedListId";

        public static bool EnableDebugRainbow => Read(DebugRainbowKey, false);
        public static bool EnableDebugCaching => Read(DebugCachingKey, false);
        public static bool WriteLogs => Read(WriteLogsKey, false);
        public static string EventLabel => Read<string>(EventLabelKey, null);
        public static string SelectedListId => Read<string>(SelectedListIdKey, null);

        public static Task SetEnableDebugRainbow(bool value) => Write(DebugRainbowKey, value);
        public static Task SetEnableDebugCaching(bool value) => Write(DebugCachingKey, value);
        public static Task SetWriteLogs(bool value) => Write(WriteLogsKey, value);
        public static Task SetEventLabel(string value) => Write(EventLabelKey, value);
        public static Task SetSelectedListId(string value) => Write(SelectedListIdKey, value);

        private static readonly System.Collections.Generic.Dictionary<string, object> Values =
            new System.Collections.Generic.Dictionary<string, object>();

        // The application whose values Values holds: an app started anew in the same process (the device stand-in's
        // tests) reads its own store, not the values a former app left.
        private static Application _owner;

        private static T Read<T>(string key, T defaultValue)
        {
            lock (Values)
            {
                if (_owner != Application.Current)
                {
                    Values.Clear();
                    _owner = Application.Current;
                }

                if (Values.TryGetValue(key, out var value))
                    return value is T typed ? typed : defaultValue;
            }

            var properties = Application.Current?.Properties;
            if (properties != null && properties.TryGetValue(key, out var stored) && stored is T storedValue)
            {
                lock (Values) Values[key] = storedValue;
                return storedValue;
            }

            return defaultValue;
        }

        private static Task Write(string key, object value)
        {
            lock (Values) Values[key] = value;

            var application = Application.Current;
            if (application == null)
                return Task.CompletedTask;

            application.Properties[key] = value;
            return application.SavePropertiesAsync();
        }
    }
}

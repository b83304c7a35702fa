// Stand-in for Android.Content(.PM/.Res) of Mono.Android: a context whose folders lie under the device's data folder,
// intents that say what they would open, services started in-process, and a content resolver over device files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string TelephonyService = "phone";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        private static readonly Dictionary<string, object> SystemServices = new Dictionary<string, object>();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private static int _startId;

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => "com.velbera.fennofen";
        public virtual Resources Resources => Resources.System;
        public AssetManager Assets { get; } = new AssetManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.IO.File FilesDir => Folder("files");
        public Java.IO.File CacheDir => Folder("cache");

        internal static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(Application.DataRoot, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                    SystemServices[name] = service = CreateSystemService(name);
                return service;
            }
        }

        private static object CreateSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Net.ConnectivityManager();
                case WifiService: return new Net.Wifi.WifiManager();
                case TelephonyService: return new Telephony.TelephonyManager();
                case InputMethodService: return new Views.InputMethods.InputMethodManager();
                case WindowService: return new Views.WindowManager();
                default: return null;
            }
        }

        /// <summary>The device grants every permission the app asks for.</summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>
        /// Only reports the intent through Application.Say: nothing is launched, and an intent no
        /// activity can handle does not throw ActivityNotFoundException as it does on Android.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Application.Say("opens " + intent);

        /// <summary>Creates the service class the intent names (once) and starts it, as the system would.</summary>
        public virtual ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType ?? throw new ArgumentException("The intent names no service class.");
            Service service;
            bool created;
            lock (RunningServices)
            {
                created = !RunningServices.TryGetValue(type, out service);
                if (created) RunningServices[type] = service = (Service)Activator.CreateInstance(type);
            }
            // OnCreate and OnStartCommand run synchronously on the caller's thread before
            // StartService returns, whereas Android runs them later on the main thread.
            if (created)
            {
                Application.Say("service started: " + type.Name);
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, System.Threading.Interlocked.Increment(ref _startId));
            return new ComponentName(PackageName, type.FullName);
        }

        public virtual bool StopService(Intent intent)
        {
            Service service;
            lock (RunningServices)
            {
                if (intent.ComponentType == null || !RunningServices.TryGetValue(intent.ComponentType, out service)) return false;
                RunningServices.Remove(intent.ComponentType);
            }
            Application.Say("service stopped: " + intent.ComponentType.Name);
            service.OnDestroy();
            return true;
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The base context is kept but no call is forwarded to it, unlike Android's
        /// ContextWrapper, which delegates everything to its base, so every context here shares the
        /// same system services and data folder.
        /// </summary>
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456, ClearTop = 67108864, SingleTop = 536870912, ClearTask = 32768, NoHistory = 1073741824, GrantReadUriPermission = 1 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; set; }
        /// <summary>The activity or service class the intent is addressed to.</summary>
        public Type ComponentType { get; set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri uri) { Data = uri; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent PutExtras(Bundle extras) { (Extras ?? (Extras = new Bundle())).PutAll(extras); return this; }
        public Intent PutExtra(string name, string value) { (Extras ?? (Extras = new Bundle())).PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { (Extras ?? (Extras = new Bundle())).PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { (Extras ?? (Extras = new Bundle())).PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { (Extras ?? (Extras = new Bundle())).Put(name, value); return this; }
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add(Action);
            if (ComponentType != null) parts.Add(ComponentType.Name);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type " + Type);
            if (Extras != null && Extras.Size() > 0) parts.Add("extras " + Extras);
            return "intent " + string.Join(" ", parts);
        }
    }

    public static class ContentUris
    {
        public static Net.Uri WithAppendedId(Net.Uri contentUri, long id) => Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }

    /// <summary>
    /// Content providers of the device: a content://authority/path URI stands for the file
    /// &lt;data&gt;/content/authority/path; queries answer the usual columns (_data, _display_name, _size) for it.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        public static string FileOf(Net.Uri uri)
        {
            if (uri == null) return null;
            if (uri.Scheme == "file") return uri.Path;
            if (uri.Scheme != "content") return null;
            return Path.Combine(Application.DataRoot, "content", uri.Authority ?? "", (uri.Path ?? "").TrimStart('/'));
        }

        /// <summary>
        /// selection, selectionArgs and sortOrder are ignored and the cursor always holds one row
        /// for the mapped file, while Android hands them to the provider; a requested column other
        /// than those four is null.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = FileOf(uri);
            if (file == null || !File.Exists(file)) return null;
            var columns = projection ?? new[] { "_id", "_data", Provider.OpenableColumns.DisplayName, Provider.OpenableColumns.Size };
            var cursor = new MatrixCursor(columns);
            cursor.AddRow(columns.Select(c => c == "_data" ? file : c == Provider.OpenableColumns.DisplayName ? Path.GetFileName(file)
                : c == Provider.OpenableColumns.Size ? new FileInfo(file).Length.ToString() : c == "_id" ? uri.LastPathSegment : null).ToArray<object>());
            return cursor;
        }

        /// <summary>
        /// A URI that maps to no file throws Java.IO.IOException, and a missing file throws
        /// System.IO.FileNotFoundException here, where Android throws Java.IO.FileNotFoundException
        /// for both.
        /// </summary>
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(FileOf(uri) ?? throw new Java.IO.IOException("No content provider for " + uri));

        /// <summary>
        /// mode is ignored and a missing file throws even for a writing mode, while Android passes
        /// the mode to the provider.
        /// </summary>
        public ParcelFileDescriptor OpenFileDescriptor(Net.Uri uri, string mode)
        {
            var file = FileOf(uri);
            if (file == null || !File.Exists(file)) throw new Java.IO.IOException("No such file: " + uri);
            return new ParcelFileDescriptor(new Java.IO.FileDescriptor(file));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        Density = 4096, LayoutDirection = 8192, FontScale = 1073741824
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

    [Flags]
    public enum ForegroundService { TypeNone = 0, TypeDataSync = 1, TypeMediaPlayback = 2, TypeLocation = 8 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Only this one framework resource exists, so GetIdentifier gives 0 and GetBoolean throws
        /// NotFoundException for every other one, and this setting always reads true.
        /// </summary>
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int> { ["android:bool/config_showNavigationBar"] = 17891447 };
        private static readonly Dictionary<int, bool> Booleans = new Dictionary<int, bool> { [17891447] = true };

        /// <summary>The resources of the device (the framework's, and the phone's display).</summary>
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>The id of a named resource, or 0 when the device has no such resource.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Ids.TryGetValue($"{defPackage}:{defType}/{name}", out var id) ? id : 0;

        public bool GetBoolean(int id) => Booleans.TryGetValue(id, out var value) ? value : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            // As Android: the colour of the first state set that is empty, else the first colour.
            var i = Array.FindIndex(states, s => s.Length == 0);
            DefaultColor = colors.Length == 0 ? 0 : colors[i < 0 ? 0 : i];
        }

        public int DefaultColor { get; }
    }
}

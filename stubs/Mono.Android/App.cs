// Stand-in for Android.App of Mono.Android: activities, services and the application context of a text phone.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public bool ResizeableActivity { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Permission { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public bool AutoVerify { get; set; }
        public string Label { get; set; }
    }

    /// <summary>The application: owns the app context and the device folder all app storage lies under.</summary>
    public class Application : ContextWrapper
    {
        private static string _dataRoot;
        private static Context _context;

        private static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "android-device-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The device's data folder: as set, else the DEVICE_DATA_DIR environment variable (the device program's
        /// --data), else a fresh temp folder.
        /// </summary>
        public static string DataRoot
        {
            get => _dataRoot ?? System.Environment.GetEnvironmentVariable("DEVICE_DATA_DIR") ?? TempRoot;
            set => _dataRoot = value;
        }

        public static Context Context { get => _context ?? (_context = new Application()); set => _context = value; }

        /// <summary>Where the phone's lines go (the device program may send them to its own screen).</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>What the phone shows or does, one line each.</summary>
        public static void Say(string text) => Output?.Invoke("[phone] " + text);
    }

    public class Activity : ContextWrapper
    {
        private static readonly List<Activity> Running = new List<Activity>();
        private View _content;

        public Intent Intent { get; set; } = new Intent();
        public bool IsFinishing { get; private set; }
        public bool IsTaskRoot => Running.Count == 0 || Running[0] == this;
        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
        public View CurrentFocus => _content?.FindFocus();
        public override Context ApplicationContext => Application.Context;

        /// <summary>What the system does to start this activity: registers it and runs OnCreate.</summary>
        public void PerformCreate(Bundle savedInstanceState = null)
        {
            Running.Add(this);
            OnCreate(savedInstanceState);
            OnStart();
            OnResume();
        }

        /// <summary>What the system does when the user touches the screen: OnUserInteraction first.</summary>
        public void DispatchUserInteraction() => OnUserInteraction();

        /// <summary>What the system does when an intent (a deep link) reaches this running single-top activity.</summary>
        public void PerformNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }

        /// <summary>What the system does when an activity it started for a result returns.</summary>
        public void DeliverActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e) => false;
        public virtual void OnUserInteraction() { }
        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(View view) => _content = view;
        public T FindViewById<T>(int id) where T : View => _content?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => action();

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Running.Remove(this);
            Application.Say($"activity {GetType().Name} finished");
            OnPause();
            OnStop();
            OnDestroy();
        }
    }

    /// <summary>A background service; Context.StartService creates and starts it.</summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public void StopSelf() => StopService(new Intent(this, GetType()));
    }
}

namespace Android.App.AppSearch
{
    public class AppSearchManager : Java.Lang.Object { }
}

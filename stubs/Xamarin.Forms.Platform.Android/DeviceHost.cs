// Stand-in for the Android UI thread (Looper/Handler) and the hand-over of the Forms Application to the screen:
// the text device (stubs/Device) drains MainThread and shows the application LoadApplication hands it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public static class DeviceHost
    {
        public static readonly MainThreadQueue MainThread = new MainThreadQueue();

        /// <summary>Receives the application LoadApplication starts; the text device shows it.</summary>
        public static Action<Application> ApplicationLoaded { get; set; }

        /// <summary>Shows what the phone does outside the app's screen (opening a URL, ...).</summary>
        public static Action<string> Report { get; set; } = Console.WriteLine;

        /// <summary>The activity that loaded the shown application (none for an app started without one).</summary>
        public static global::Android.App.Activity Activity { get; set; }

        /// <summary>Runs when the app asks to quit (Application.Quit).</summary>
        public static Action QuitRequested { get; set; }

        /// <summary>Folder the device keeps app data in (also in the DEVICE_DATA_DIR environment variable).</summary>
        public static string DataDirectory
        {
            get => Environment.GetEnvironmentVariable("DEVICE_DATA_DIR");
            set => Environment.SetEnvironmentVariable("DEVICE_DATA_DIR", value);
        }

        /// <summary>What FormsAppCompatActivity.LoadApplication does with the app on this device.</summary>
        public static void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            if (ApplicationLoaded == null)
                throw new InvalidOperationException("No device screen is attached to show the application");
            ApplicationLoaded(application);
        }
    }

    /// <summary>The UI thread's message queue: work posted from any thread runs when the device drains it.</summary>
    public class MainThreadQueue : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public int ThreadId { get; private set; } = -1;

        public bool IsMainThread => Thread.CurrentThread.ManagedThreadId == ThreadId;

        public int Count => _queue.Count;

        /// <summary>Makes the calling thread the UI thread, with this queue as its synchronization context.</summary>
        public void BindToCurrentThread()
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
        }

        public void Enqueue(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Takes the next posted action, waiting up to timeoutMs for one.</summary>
        public bool TryTake(out Action action, int timeoutMs) => _queue.TryTake(out action, timeoutMs);
    }
}

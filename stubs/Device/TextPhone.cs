// Stand-in for an Android phone's screen and touch input: shows the Forms app's current page as text after each
// step and drives it with typed commands (tap, type, back, show, wait, quit). Drivable in-process (tests) or from
// standard input (Program).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public partial class TextPhone : IDisposable
    {
        static readonly PropertyInfo PlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        readonly TextWriter _out;
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<(Element Element, string Text)> _targets = new List<(Element, string)>();
        readonly Dictionary<Cell, (int Group, int Index)> _rows = new Dictionary<Cell, (int, int)>();
        readonly ConditionalWeakTable<WebView, List<string>> _webViews = new ConditionalWeakTable<WebView, List<string>>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<Page> _appeared = new List<Page>();
        readonly Stopwatch _uptime = Stopwatch.StartNew();
        long _lastWork;
        bool _attached;
        List<Page> _stepPopups = new List<Page>();
        long _popupOpened = -1;

        public TextPhone(TextWriter output, string dataDir = null)
        {
            _out = output;
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            DeviceHost.DataDirectory = DataDir;
            DeviceHost.Activity = null;
            // A new phone process: animations an app that ran before left running stop with its ticker.
            Ticker.SetDefault(new DeviceTicker());
            ZXing.Mobile.ScannerCamera.FrameSource = null;
            // A phone start is a new process: no popups of an app started before.
            Rg.Plugins.Popup.Services.PopupNavigation.SetInstance(null);
            // ... nor apps listening to its network.
            Plugin.Connectivity.CrossConnectivity.Device.Reset();
            DeviceHost.ApplicationLoaded = Show;
            DeviceHost.Report = line => _out.WriteLine("[phone] " + line);
            DeviceHost.QuitRequested = () => Closed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
                _dialogs.Add(new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.Result.TrySetResult(b != null && b == a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
                _dialogs.Add(new Dialog(a.Title, null, new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }), b => a.Result.TrySetResult(b))));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
            {
                var dialog = new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, null) { Input = a.InitialValue ?? "" };
                dialog.Answer = b => a.Result.TrySetResult(b != null && b == a.Accept ? dialog.Input : null);
                _dialogs.Add(dialog);
            });
        }

        /// <summary>Where the app keeps its data (--data, or a fresh temp folder).</summary>
        public string DataDir { get; }

        public Application App { get; private set; }

        /// <summary>The app was quit or left by its last back press.</summary>
        public bool Closed { get; private set; }

        /// <summary>The back key. Defaults to the started activity's OnBackPressed, else what Forms' Android activity does.</summary>
        public Action BackPressed { get; set; }

        /// <summary>The screen printed last.</summary>
        public string LastScreen { get; private set; } = "";

        /// <summary>Starts an app (see Apps) on this thread as the UI thread and prints its first screen.</summary>
        public void Boot(Action start)
        {
            using (UiThread())
            {
                Safely(start);
                Settle();
                Print();
            }
        }

        /// <summary>Runs one typed command and prints the screen after it; false once the phone is done.</summary>
        public bool Execute(string line)
        {
            line = line?.Trim() ?? "";
            if (Closed || line.Length == 0)
                return !Closed;
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            using (UiThread())
            {
                var show = true;
                _stepPopups = Popups();
                _popupOpened = -1;
                Safely(() =>
                {
                    // A touch or key reaches the activity first (Android's onUserInteraction).
                    if (command == "tap" || command == "doubletap" || command == "pull" || command == "swipe" || command == "type" || command == "back")
                        DeviceHost.Activity?.DispatchUserInteraction();
                    switch (command)
                    {
                        case "tap": show = Tap(argument); break;
                        case "doubletap": show = Tap(argument, 2); break;
                        case "pull": show = Pull(argument); break;
                        case "swipe": show = Swipe(argument); break;
                        case "type": show = TypeInto(argument); break;
                        case "back":
                            if (_dialogs.Count > 0) Answer(null);
                            else (BackPressed ?? (DeviceHost.Activity == null ? DefaultBack : (Action)ActivityBack))();
                            break;
                        case "camera": HoldBeforeCamera(argument); break;
                        case "link":
                            // A deep link opened elsewhere on the phone: Android hands it to the running single-top activity.
                            if (DeviceHost.Activity == null) { _out.WriteLine("no activity takes links"); show = false; }
                            else DeviceHost.Activity.PerformNewIntent(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(argument)));
                            break;
                        case "sleep":
                            // Home: the app stays in the background; the phone shows its home screen and status bar.
                            App?.SendSleep();
                            LastScreen = "=== home screen ===\n" + string.Concat(AndroidX.Core.App.NotificationManagerCompat.From(null).ActiveNotifications
                                .Select(n => $"  Notification \"{Text(n.Title)}\" \"{Text(n.Text)}\"\n"));
                            _out.Write(LastScreen);
                            show = false;
                            break;
                        case "resume": App?.SendResume(); break;
                        case "show": break;
                        case "wait":
                            if (int.TryParse(argument, out var ms)) Pump(int.MaxValue, ms);
                            else { _out.WriteLine("wait takes milliseconds"); show = false; }
                            break;
                        case "quit":
                            App?.SendSleep();
                            // The app's properties saved as it sleeps go to its own data folder, before the next phone's.
                            Pump(100, 3000);
                            Closed = true;
                            show = false;
                            break;
                        default:
                            _out.WriteLine($"unknown command '{command}': tap, doubletap, pull, swipe, type, back, camera, sleep, resume, link, show, wait, quit");
                            show = false;
                            break;
                    }
                });
                if (show && !Closed)
                {
                    Settle();
                    Print();
                }
            }
            return !Closed;
        }

        /// <summary>Reads commands until quit or end of input, running posted work while it waits.</summary>
        public void Run(TextReader input, bool echo)
        {
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = input.ReadLine()) != null)
                    lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            using (UiThread())
            {
                while (!Closed && !lines.IsCompleted)
                {
                    if (lines.TryTake(out var line, 20))
                    {
                        if (echo)
                            _out.WriteLine("> " + line);
                        Execute(line);
                    }
                    while (DeviceHost.MainThread.TryTake(out var work, 0))
                        Safely(work);
                }
            }
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            if (DeviceHost.ApplicationLoaded == Show)
            {
                DeviceHost.ApplicationLoaded = null;
                DeviceHost.Report = Console.WriteLine;
                DeviceHost.QuitRequested = null;
            }
        }

        /// <summary>Back as Forms' Android activity handles it: the top popup, else the pages, else the app closes.</summary>
        public void DefaultBack()
        {
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;
            var modals = App?.MainPage?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;
            if (top != null && top.SendBackButtonPressed())
                return;
            if (modals?.Count > 0)
            {
                App.MainPage.Navigation.PopModalAsync();
                return;
            }
            _out.WriteLine("[phone] back on the first page: the app closes");
            App?.SendSleep();
            Closed = true;
        }

        /// <summary>Back through the started activity; when it finishes, the app goes to sleep and closes.</summary>
        void ActivityBack()
        {
            var activity = DeviceHost.Activity;
            activity.OnBackPressed();
            if (!activity.IsFinishing)
                return;
            App?.SendSleep();
            Closed = true;
        }

        void Show(Application app)
        {
            App = app;
            app.SendStart();
        }

        IDisposable UiThread()
        {
            var previous = SynchronizationContext.Current;
            DeviceHost.MainThread.BindToCurrentThread();
            return new Restore(() => SynchronizationContext.SetSynchronizationContext(previous));
        }

        void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                _out.WriteLine($"!! app error: {e.GetType().Name}: {e.Message}");
                var frame = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                if (frame != null)
                    _out.WriteLine("!!   " + frame);
            }
        }

        /// <summary>
        /// Runs posted work until none came for quietMs (or maxMs passed). Animation frames count as work for a second after
        /// other work: transitions finish, while a longer animation (a toast's progress bar) is shown as it runs, as a phone shows it.
        /// A popup that opened during the step ends it once shown (PopupShown), but a wait (no quietMs) runs for its time.
        /// </summary>
        void Pump(int quietMs, int maxMs)
        {
            var clock = Stopwatch.StartNew();
            long last = 0;
            while (clock.ElapsedMilliseconds < maxMs && (!PopupShown() || quietMs == int.MaxValue))
            {
                if (DeviceHost.MainThread.TryTake(out var work, 10))
                {
                    Safely(work);
                    if (!(work.Target is Ticker))
                        _lastWork = _uptime.ElapsedMilliseconds;
                    if (_uptime.ElapsedMilliseconds - _lastWork < 1000)
                        last = clock.ElapsedMilliseconds;
                }
                else if (clock.ElapsedMilliseconds - last >= quietMs)
                    break;
            }
        }

        /// <summary>Lets the app finish the step: posted work, page appearing/disappearing, web views loading.</summary>
        void Settle()
        {
            for (var round = 0; round < 10; round++)
            {
                Pump(100, 3000);
                var changed = SyncPages();
                Render(false);
                if (!changed && !_attached || PopupShown())
                    break;
                _attached = false;
            }
        }

        /// <summary>
        /// A popup that opened during the step has shown for a second (its appearing animation ran): the step ends, so it is on
        /// the step's screen, as a person sees a toast before it closes.
        /// </summary>
        bool PopupShown()
        {
            if (!Popups().Except(_stepPopups).Any())
                _popupOpened = -1;
            else if (_popupOpened < 0)
                _popupOpened = _uptime.ElapsedMilliseconds;
            return _popupOpened >= 0 && _uptime.ElapsedMilliseconds - _popupOpened >= 1000;
        }

        void Print()
        {
            LastScreen = Render(true);
            _out.Write(LastScreen);
            _out.Flush();
        }

        sealed class Restore : IDisposable
        {
            readonly Action _action;
            public Restore(Action action) => _action = action;
            public void Dispose() => _action();
        }

        sealed class Dialog
        {
            public Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
            {
                Title = title;
                Message = message;
                Buttons = buttons.Where(b => b != null).ToList();
                Answer = answer;
            }

            public string Title { get; }
            public string Message { get; }
            public List<string> Buttons { get; }
            public Action<string> Answer { get; set; }
            public string Input { get; set; }
        }
    }
}

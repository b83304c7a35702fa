// Stands in for the XamarinDispatchScheduler package: an Rx scheduler that runs work on the Xamarin.Forms main thread
// (Device.BeginInvokeOnMainThread), after a delay when one is asked for.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xam.Reactive.Concurrency
{
    public sealed class XamarinDispatcherScheduler : LocalScheduler
    {
        public static XamarinDispatcherScheduler Current { get; } = new XamarinDispatcherScheduler();

        private XamarinDispatcherScheduler() { }

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            var cancel = new BooleanDisposable();

            void Run() => Device.BeginInvokeOnMainThread(() =>
            {
                if (!cancel.IsDisposed) work.Disposable = action(this, state);
            });

            var delay = Scheduler.Normalize(dueTime);
            if (delay == TimeSpan.Zero) Run();
            else Task.Delay(delay).ContinueWith(_ => Run());
            return new CompositeDisposable(cancel, work);
        }
    }
}

namespace XamarinDispatchScheduler
{
    /// <summary>The package's older namespace; the same scheduler.</summary>
    public static class XamarinDispatcherSchedulers
    {
        public static IScheduler Current => Xam.Reactive.Concurrency.XamarinDispatcherScheduler.Current;
    }
}

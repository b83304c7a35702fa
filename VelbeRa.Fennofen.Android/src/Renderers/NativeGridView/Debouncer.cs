/*
 * Runs an action only once calls to Invoke have stopped for the configured time. Each call signals
 * every pending wait and then queues a thread-pool wait on a fresh event, so only the latest wait
 * can reach its timeout. The set of pending events is the shared state, guarded by one lock. The
 * action runs on a thread-pool thread, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    /// <summary>
    ///     Debounces a callback function
    ///     </summary>
    public class Debouncer : IDisposable
    {
        /// <summary>
        /// Holds the event of each wait still counting down; setting an event cancels that wait.
        /// </summary>
        private readonly HashSet<ManualResetEvent> _resets = new HashSet<ManualResetEvent>();
        private readonly TimeSpan _ts;
        private readonly Action _action;
        private readonly object _mutex = new object();

        public Debouncer(TimeSpan timespan, Action action)
        {
            _ts = timespan;
            _action = action;
        }

        public void Invoke()
        {
            var thisReset = new ManualResetEvent(false);

            lock (_mutex)
            {
                // Cancel any existing countdowns
                while (_resets.Count > 0)
                {
                    var item = _resets.First();
                    _resets.Remove(item);
                    item.Set(); // Cancel the countdown
                }

                _resets.Add(thisReset);
            }

            // Invoke method after waiting is done or await is cancelled
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // WaitOne returns true when the event is set before the timeout. Example with
                    // 300 ms: calls at 0 and 100 ms; the first wait is set at 100 ms and skips,
                    // and the second times out at 400 ms and runs the action.
                    if (!thisReset.WaitOne(_ts))
                    {
                        _action.Invoke();
                    }
                }
                finally
                {
                    // Removal and disposal share the lock, so Invoke or Dispose cannot set an
                    // event after it has been disposed; the finally block runs even if the action
                    // throws.
                    lock (_mutex)
                    {
                        using (thisReset)
                        {
                            _resets.Remove(thisReset);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Cancels every pending countdown. Nothing marks the instance as disposed, so a later
        /// Invoke starts a new countdown as usual.
        /// </summary>
        public void Dispose()
        {
            lock (_mutex)
            {
                // Cancel any existing countdowns
                while (_resets.Count > 0)
                {
                    var item = _resets.First();
                    _resets.Remove(item);
                    item.Set(); // Cancel the countdown
                }
            }
        }
    }
}

/*
 * Pulses views one after another in a loop that runs alongside the caller. Start launches RunAsync
 * and keeps its task, and Stop clears the flag and awaits that task. When the loop ends, every
 * view is set back to HighestOpacity, and OnAnimationFinished is raised from the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Controls.Utils
{
    /// <summary>
    /// Fades a set of views in and out, one after another, every AnimationInterval ms, up to
    /// HighestOpacity, until Stop. OnAnimationFinished is raised when the cycling stops.
    /// </summary>
    public class FadeInAnimator
    {
        private readonly List<View> _views;
        private bool _isRunning;
        private Task _loop = Task.CompletedTask;

        public event EventHandler OnAnimationFinished;

        public FadeInAnimator(params View[] views)
        {
            // Null views are dropped, and a null array gives an empty list, in which case the loop
            // ends at once.
            _views = views?.Where(v => v != null).ToList() ?? new List<View>();
        }

        public int AnimationInterval { get; set; } = 300;

        public double HighestOpacity { get; set; } = 1;

        public double LowestOpacity { get; set; } = 0.2;

        public bool IsRunning => _isRunning;

        public Task Start()
        {
            // A Start while already running is ignored.
            if (_isRunning)
                return Task.CompletedTask;

            _isRunning = true;
            // The loop is not awaited: the returned task is already complete, and Stop is what
            // waits on _loop.
            _loop = RunAsync();
            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            _isRunning = false;
            // The flag is checked only between fades, so Stop can wait up to two fades. With the
            // default interval of 300, that is about 600 ms.
            await _loop;
        }

        public void ClearViews()
        {
            foreach (var view in _views)
                view.AbortAnimation("FadeTo");
            _views.Clear();
        }

        private async Task RunAsync()
        {
            try
            {
                // The interval is read once per run, so a change takes effect only on the next
                // Start. Values of 0 or below become 1 ms.
                var duration = (uint)Math.Max(1, AnimationInterval);
                while (_isRunning && _views.Count > 0)
                {
                    // Iterating over a copy lets ClearViews empty the list without breaking this
                    // loop; the while check then ends it.
                    foreach (var view in _views.ToList())
                    {
                        if (!_isRunning)
                            break;
                        await Device.InvokeOnMainThreadAsync(() => view.FadeTo(HighestOpacity, duration));
                        await Device.InvokeOnMainThreadAsync(() => view.FadeTo(LowestOpacity, duration));
                    }
                }

                // These resets are queued to the main thread and not awaited, so Stop can return
                // before they apply.
                foreach (var view in _views.ToList())
                    Device.BeginInvokeOnMainThread(() => view.Opacity = HighestOpacity);
            }
            finally
            {
                // Runs even if a fade throws, so the animator can always be started again and
                // listeners always hear the end.
                _isRunning = false;
                OnAnimationFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class UIExtensions
    {
        /// <summary>
        /// Only UWP waits one second before setting focus. Other platforms focus at once.
        /// </summary>
        public static async Task FocusElement(this Entry control)
        {
            // Sometimes there is a timeout needed for the focus to set.
            // If the popup was opened very recently this sequence can mess it up.
            if (Device.RuntimePlatform == Device.UWP)
            {
                await Task.Delay(1000);
            }

            control.Focus();
        }
        /// <summary>
        /// Queues func on the UI thread and returns at once. The task completes with func's result,
        /// or faults with its exception, after the UI thread has run it.
        /// </summary>
        public static  Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Actually invoke your function in here and then...
                    T res = func.Invoke();
                    // ...set your TCS's result to the result of the call.
                    tcs.SetResult(res);
                }
                catch (Exception e)
                {
                    // If an error occurs while executing action set the
                    // exception so that it will be thrown on the caller's
                    // side when awaited
                    tcs.SetException(e);
                }
            });

            // Return the task immediately and don't await the BeginInvoke... That's the whole point
            return tcs.Task;
        }
    }
}

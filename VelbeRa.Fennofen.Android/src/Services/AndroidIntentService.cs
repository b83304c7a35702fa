using Android.Content;
using VelbeRa.Fennofen.Forms.Services;

namespace VelbeRa.Fennofen.Android.Services
{
    public class AndroidIntentService : IIntentService
    {
        /// <summary>
        /// Always returns true; any failure to start the activity surfaces as an exception.
        /// </summary>
        public bool OpenUrl(string url)
        {
            // Started from the application context, so the intent carries the new-task flag
            // needed for launches outside an activity.
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);

            return true;
        }
    }
}

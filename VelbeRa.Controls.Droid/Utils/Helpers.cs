using Android.App;
using Android.Content;
using Android.Views;

namespace VelbeRa.Controls.Droid.Utils
{
    public static class Helpers
    {
        /// <summary>The activity behind a context (unwrapping context wrappers), or null when there is none.</summary>
        public static Activity TryGetContextAsActivity(Context context)
        {
            while (context != null)
            {
                if (context is Activity activity)
                {
                    return activity;
                }

                context = (context as ContextWrapper)?.BaseContext;
            }

            return null;
        }

        public static ViewStates ToViewState(this bool isVisible) => isVisible ? ViewStates.Visible : ViewStates.Gone;
    }
}

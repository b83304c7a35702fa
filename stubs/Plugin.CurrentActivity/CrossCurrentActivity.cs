// Stands in for Plugin.CurrentActivity (CrossCurrentActivity): remembers the activity the app started with. The activity
// and bundle are typed object, so this library needs no Android types.
using System;

namespace Plugin.CurrentActivity
{
    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs(object activity) { Activity = activity; }
        public object Activity { get; }
    }

    public interface ICurrentActivity
    {
        object Activity { get; set; }
        event EventHandler<ActivityEventArgs> ActivityStateChanged;
        void Init(object activity, object bundle);
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        private object _activity;

        public object Activity
        {
            get => _activity;
            set
            {
                _activity = value;
                ActivityStateChanged?.Invoke(this, new ActivityEventArgs(value));
            }
        }

        public event EventHandler<ActivityEventArgs> ActivityStateChanged;

        /// <summary>
        /// Only stores the activity; the plugin also registers lifecycle callbacks so each later
        /// activity becomes current, which never happens here.
        /// </summary>
        public void Init(object activity, object bundle) => Activity = activity;
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> _current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static bool IsSupported => true;
        public static ICurrentActivity Current => _current.Value;
    }
}

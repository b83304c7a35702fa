using System;
using Xamarin.Forms;

namespace VelbeRa.Controls.Touch
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    /// <summary>One step of one finger's touch: its id, what happened and where (in view units).</summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public Point Location { get; }

        public bool IsInContact { get; }
    }

    /// <summary>
    /// Routing effect ("VelbeRa.TouchEffect") whose platform part reports raw touches through
    /// OnTouchAction.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event EventHandler<TouchActionEventArgs> TouchAction;

        public TouchEffect() : base("VelbeRa.TouchEffect")
        {
        }

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args) => TouchAction?.Invoke(element, args);
    }
}

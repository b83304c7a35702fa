/*
 * Payload-free Prism pub/sub event; publishing it calls each subscriber with no arguments.
 */
using Prism.Events;

namespace VelbeRa.Fennofen.Forms.Events
{
    public class NotificationsReadEvent: PubSubEvent
    {
    }
}

/*
 * Subscribes payload-free Prism events with handlers wrapped by an ErrorCatcher, passing the
 * finally and catch callbacks, message and showError flag through to the wrapper.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class PubSubEventExtensions
    {
        public static SubscriptionToken SafeSubscribe(this PubSubEvent pubSubEvent, Action action, ErrorCatcher errorCatcher, Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            return pubSubEvent.Subscribe(errorCatcher.WrapAction(action, finallyAction, catchAction, message, showError));
        }

        /// <summary>
        /// The wrapper is awaited before Subscribe runs, so the handler is registered only after
        /// WrapActionAsync completes, and an exception thrown while wrapping leaves the event
        /// unsubscribed.
        /// </summary>
        public static async Task<SubscriptionToken> SafeSubscribeAsync(this PubSubEvent pubSubEvent, Func<Task> action, ErrorCatcher errorCatcher, Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            return pubSubEvent.Subscribe(await errorCatcher.WrapActionAsync(action, finallyAction, catchAction, message, showError));
        }
    }
}

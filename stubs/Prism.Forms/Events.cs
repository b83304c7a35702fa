// Stands in for Prism's event aggregator (Prism.Events): one event object per type, subscriptions
// by token or action, thread options and filters. Subscriptions are held until unsubscribed (Prism
// holds a handler's target weakly unless kept alive, which would drop the app's wrapped handlers,
// SafeSubscribe's closures, at the next garbage collection).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction) { _unsubscribe = unsubscribeAction; }

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _token.GetHashCode();

        /// <summary>Unsubscribes the subscription this token stands for.</summary>
        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        internal sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public Delegate Filter;
            public ThreadOption ThreadOption;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        internal SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, Delegate filter)
        {
            var token = new SubscriptionToken(Unsubscribe);
            var subscription = new Subscription
            {
                Token = token,
                Action = action ?? throw new ArgumentNullException(nameof(action)),
                Filter = filter,
                ThreadOption = threadOption,
            };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return token;
        }

        /// <summary>Runs every subscription whose filter accepts the payload, on its thread.</summary>
        internal void InternalPublish(params object[] arguments)
        {
            List<Subscription> subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.ToList();
            foreach (var subscription in subscriptions)
            {
                if (subscription.Filter != null && !(bool)subscription.Filter.DynamicInvoke(arguments)) continue;
                void Invoke() => Call(subscription.Action, arguments);
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread: Device.BeginInvokeOnMainThread(Invoke); break;
                    case ThreadOption.BackgroundThread: Task.Run(Invoke); break;
                    default: Invoke(); break;
                }
            }
        }

        private static void Call(Delegate action, object[] arguments)
        {
            try { action.DynamicInvoke(arguments); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal void InternalUnsubscribe(Delegate action)
        {
            // This removes every subscription made with an equal delegate, whereas Prism removes
            // only the first one it finds for that action.
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action.Equals(action));
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }
    }

    /// <summary>An event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread, false);
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);
        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, threadOption, null);

        public virtual void Publish() => InternalPublish();

        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);

    }

    /// <summary>An event carrying a <typeparamref name="TPayload"/>.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter) =>
            InternalSubscribe(action, threadOption, filter);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

    }
}

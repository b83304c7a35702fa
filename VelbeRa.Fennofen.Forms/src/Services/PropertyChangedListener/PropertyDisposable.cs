/*
 * Groups Rx subscriptions per property in CompositeDisposables behind a lock. DisposePropertyWith
 * files a subscription under its property, and either one property's group or all groups can be
 * ended later.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Services.PropertyChangedListener
{
    /// <summary>
    /// Subscriptions kept per property, so one property's subscriptions can be ended alone or all
    /// of them at once.
    /// </summary>
    public class PropertyDisposable : IDisposable
    {
        private readonly Dictionary<IProperty, CompositeDisposable> _subscriptions = new Dictionary<IProperty, CompositeDisposable>();

        /// <summary>
        /// The first subscription for a property creates its group; later ones join it.
        /// </summary>
        public void Add(IProperty property, IDisposable subscription)
        {
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(property, out var disposables))
                    _subscriptions[property] = disposables = new CompositeDisposable();
                disposables.Add(subscription);
            }
        }

        /// <summary>Ends the subscriptions of this property only.</summary>
        public void Dispose(IProperty property)
        {
            CompositeDisposable disposables;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(property, out disposables))
                    return;
                _subscriptions.Remove(property);
            }

            disposables.Dispose();
        }

        /// <summary>
        /// The dictionary is emptied, not closed, so Add still works afterwards and starts fresh
        /// groups.
        /// </summary>
        public void Dispose()
        {
            List<CompositeDisposable> all;
            lock (_subscriptions)
            {
                all = new List<CompositeDisposable>(_subscriptions.Values);
                _subscriptions.Clear();
            }

            all.ForEach(d => d.Dispose());
        }
    }

    public static class PropertyDisposableExtensions
    {
        public static IDisposable DisposePropertyWith(this IDisposable subscription, IProperty property, PropertyDisposable disposables)
        {
            disposables.Add(property, subscription);
            return subscription;
        }
    }
}

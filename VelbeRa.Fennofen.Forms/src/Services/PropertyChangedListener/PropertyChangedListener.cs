/*
 * Connects property change streams to the update service and to two Rx subjects. Subscribe
 * attaches to each property's OnChanged stream. Every change is passed to UpdateItemField and then
 * published on OnPropertyUpdated. Subscriptions are stored in a PropertyDisposable tied to each
 * property, so Unsubscribe and Dispose can release them. The Notify overloads publish without
 * calling the update service, converting ItemProperty values to fields through ItemFieldFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;

namespace VelbeRa.Fennofen.Forms.Services.PropertyChangedListener
{
    public class PropertyChangedListener : IPropertyChangedListener, IDisposable
    {
        private readonly PropertyDisposable _disposables = new PropertyDisposable();
        private readonly IUpdateService _updateService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;

        public Subject<IProperty> OnPropertyUpdated { get; } = new Subject<IProperty>();
        public Subject<Item> OnItemUpdated { get; } = new Subject<Item>();

        public PropertyChangedListener(IUpdateService updateService, IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _updateService = updateService;
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
        }

        public void Subscribe(IProperty property)
        {
            // currently we can't subscribe to item relation properties because they don't have updated values until user selects a new one
            if (property is ItemRelationProperty)
                return;

            if (property == null)
                return;

            // The subscription is recorded against this property in _disposables, which is what
            // Unsubscribe(property) later disposes.
            property.OnChanged().Subscribe(OnUpdate).DisposePropertyWith(property, _disposables);
        }

        /// <summary>
        /// Calls the update service before publishing, so subscribers are notified only after the
        /// change has been handed to the update service.
        /// </summary>
        private void OnUpdate(IProperty property)
        {
            if (property != null)
            {
                _updateService.UpdateItemField(property);
                OnPropertyUpdated?.OnNext(property);
            }
        }

        /// <inheritdoc />
        public void Subscribe(IEnumerable<IProperty> properties)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    Subscribe(property);
                }
            }
        }

        public void Unsubscribe(IProperty property)
        {
            if (property == null)
                return;

             // Disposes only what was recorded for this property; other subscriptions stay active.
             _disposables.Dispose(property);
        }

        public void Unsubscribe(IEnumerable<IProperty> properties)
        {
            if (properties == null)
                return;

            foreach (var property in properties)
            {
                Unsubscribe(property);
            }
        }

        /// <summary>
        /// Unlike OnUpdate, this does not call UpdateItemField; it only informs subscribers.
        /// </summary>
        public void Notify(IProperty property)
        {
            if (property != null)
                OnPropertyUpdated?.OnNext(property);
        }

        public void Notify(IEnumerable<IProperty> properties)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    if (property != null)
                        OnPropertyUpdated?.OnNext(property);
                }
            }
        }

        /// <inheritdoc />
        public void Notify(ItemProperty property)
        {
            if (property != null)
                Notify(ItemFieldFactory.GetItemField(property, _navigationService, _eventAggregator)); // iteratorVersion is not relevant, so pass null.
        }

        /// <inheritdoc />
        public void Notify(IEnumerable<ItemProperty> properties)
        {
            // A null sequence stays null and is ignored by the overload it reaches. The Select is
            // lazy, so each field is built as that overload enumerates it.
            Notify(properties?.Select(p => ItemFieldFactory.GetItemField(p, _navigationService, _eventAggregator)));      // iteratorVersion is not relevant, so pass null.
        }

        /// <inheritdoc />
        public void Notify(Item item)
        {
            // The item is published before its properties, and a null item publishes nothing at
            // all.
            if (item != null)
                OnItemUpdated?.OnNext(item);

            Notify(item?.Properties);
        }

        /// <summary>
        /// Releases every property subscription; the two subjects are not completed.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}

/*
 * Declares a hub that tracks subscribed field properties and pushes updated fields or whole items
 * through two Rx subjects; Notify accepts view-model properties, stored item properties or an
 * item.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Services.PropertyChangedListener
{
    /// <summary>Relays field edits between the panels of the item page.</summary>
    public interface IPropertyChangedListener
    {
        /// <summary>
        /// A Subject both emits to subscribers and accepts OnNext, so anyone holding it can
        /// publish.
        /// </summary>
        Subject<IProperty> OnPropertyUpdated { get; }
        Subject<Item> OnItemUpdated { get; }
        void Subscribe(IProperty property);
        void Subscribe(IEnumerable<IProperty> properties);
        void Unsubscribe(IProperty property);
        void Unsubscribe(IEnumerable<IProperty> properties);
        void Notify(IProperty property);
        void Notify(IEnumerable<IProperty> properties);
        void Notify(ItemProperty property);
        void Notify(IEnumerable<ItemProperty> properties);
        void Notify(Item item);
    }
}

/*
 * Extracts a numeric field id from a property's id string, and turns a property's ValueChanged
 * event into an observable that emits the property itself.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class ItemPropertyDTOExtensions
    {
        public static int? GetFieldId(this ItemProperty properties)
        {
            // All digits are kept and joined, so "field_12" gives 12 and "a1b2" also gives 12; a
            // null id, an id with no digits, or digits too long for an int fail TryParse and
            // return null.
            if (int.TryParse(new string(properties.PropertyId?.Where(char.IsDigit).ToArray() ?? Array.Empty<char>()) ?? string.Empty, out var fieldId))
            {
                return fieldId;
            }

            return null;
        }

        public static IObservable<IProperty> OnChanged(this IProperty property)
        {
            // Each subscription attaches its own handler and detaches it on dispose; the event
            // sender, cast to IProperty, becomes the emitted value.
            return Observable
                .FromEventPattern<EventHandler<EventArgs>, IProperty>(handler => (sender, args) => handler(sender, sender as IProperty), handler => property.ValueChanged += handler, handler => property.ValueChanged -= handler)
                .Select(arg => arg.EventArgs);
        }
    }
}

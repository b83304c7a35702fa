/*
 * Adds bulk operations to ObservableCollection that write straight to the protected Items list,
 * which raises no per-item events. Each operation then raises the Count and "Item[]" property
 * changes and a single CollectionChanged. Every operation calls CheckReentrancy before touching
 * Items, so a change made from inside a CollectionChanged handler is refused the same way
 * ObservableCollection's own methods refuse it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace VelbeRa.Controls.Mvvm.Collections
{
    /// <summary>ObservableCollection that adds, removes and replaces whole ranges with one notification.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Appends items. Add mode raises one Add event listing them (nothing when there are none);
        /// Reset mode raises one Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            // Only Add and Reset are accepted, and any other mode throws before the collection is
            // touched.
            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
                throw new ArgumentException("Mode must be Add or Reset.", nameof(notificationMode));

            CheckReentrancy();
            // The Add event reports where the new items begin: with 3 existing items, adding 2
            // reports index 3.
            var startIndex = Count;
            // The input is copied first, so AddRange(this) does not enumerate the list it is
            // appending to, and the same list is passed in the event.
            var added = collection.ToList();
            foreach (var item in added)
                Items.Add(item);

            // An empty Add raises nothing, but an empty Reset still raises Reset.
            if (added.Count == 0 && notificationMode == NotifyCollectionChangedAction.Add)
                return;

            RaiseCountAndIndexer();
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }

        /// <summary>Removes each of items present; one Reset when any was removed.</summary>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            CheckReentrancy();
            var removedAny = false;
            // The copy lets a collection built from this list be passed in. Remove takes only the
            // first equal item, so an item listed twice in the argument removes two copies.
            foreach (var item in collection.ToList())
                removedAny |= Items.Remove(item);

            if (!removedAny)
                return;

            RaiseCountAndIndexer();
            // The removed items may sit anywhere in the list, so a single Reset is raised instead
            // of one Remove with an index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Replaces the whole content with collection; one Reset.</summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            CheckReentrancy();
            // The copy is taken before Clear, so passing this list, or a lazy query over it, keeps
            // its items instead of ending up empty.
            var items = collection.ToList();
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);

            // The notifications are raised even when the content did not change, for example when
            // replacing empty with empty.
            RaiseCountAndIndexer();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void RaiseCountAndIndexer()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}

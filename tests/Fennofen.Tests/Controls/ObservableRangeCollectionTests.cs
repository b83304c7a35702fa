/*
 * Checks that ObservableRangeCollection reports a whole range change with a single
 * CollectionChanged event. AddRange reports it as one Add, or as a Reset when asked; ReplaceRange
 * reports it as a Reset.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using VelbeRa.Controls.Mvvm.Collections;
using Xunit;

namespace Fennofen.Tests.Controls
{
    public class ObservableRangeCollectionTests
    {
        [Theory]
        [InlineData("AddRange", NotifyCollectionChangedAction.Add, new[] { 1, 2, 3, 4 })]
        [InlineData("AddRangeReset", NotifyCollectionChangedAction.Reset, new[] { 1, 2, 3, 4 })]
        [InlineData("ReplaceRange", NotifyCollectionChangedAction.Reset, new[] { 3, 4 })]
        public void A_range_change_raises_one_notification(string operation, NotifyCollectionChangedAction expectedAction, int[] expectedItems)
        {
            // The collection starts as 1, 2. Adding 3, 4 gives 1, 2, 3, 4, while replacing with
            // them gives only 3, 4.
            var collection = new ObservableRangeCollection<int>(new[] { 1, 2 });
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (s, e) => events.Add(e);

            switch (operation)
            {
                case "AddRange": collection.AddRange(new[] { 3, 4 }); break;
                case "AddRangeReset": collection.AddRange(new[] { 3, 4 }, NotifyCollectionChangedAction.Reset); break;
                case "ReplaceRange": collection.ReplaceRange(new[] { 3, 4 }); break;
            }

            // Assert.Single fails if the range was reported one item at a time.
            var change = Assert.Single(events);
            Assert.Equal(expectedAction, change.Action);
            Assert.Equal(expectedItems, collection);
            if (expectedAction == NotifyCollectionChangedAction.Add)
            {
                // The added block starts at index 2, right after the two starting items, and
                // NewItems carries both items in order.
                Assert.Equal(2, change.NewStartingIndex);
                Assert.Equal(new object[] { 3, 4 }, change.NewItems);
            }
        }
    }
}

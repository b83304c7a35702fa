/*
 * Copies a table group model into a new instance that has the same header fields and its own
 * ObservableCollection of group items.
 */
using System.Collections.ObjectModel;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class ForceTableGroupModelExtensions
    {
        public static ForceTableGroupModel<T> DeepCopy<T>(this ForceTableGroupModel<T> original)
        {
            var copy = new ForceTableGroupModel<T>
            {
                GroupId = original.GroupId,
                Label = original.Label,
                SequenceNr = original.SequenceNr,
                IsSelectable = original.IsSelectable,
                IsSelected = original.IsSelected,
                IsExpanded = original.IsExpanded,
                BackgroundColor = original.BackgroundColor,
                GroupItems = new ObservableCollection<T>()
            };

            // Only the collection is new and the items are the same references, so edits to an
            // item show in both groups, while adding or removing items in one leaves the other
            // unchanged.
            original.GroupItems.ForEach(x => copy.GroupItems.Add(x));

            return copy;
        }
    }
}

/*
 * Turns groups of picker values into the flat observable row list a table view binds to. A group
 * header is added only when grouping is on, followed by the values of that group if it is
 * expanded. The helpers also set alternating row colors, filter on normalized search text, and
 * expand or collapse one group by inserting or removing rows in place. FilterGroups works on a
 * deep copy, so the unfiltered groups stay intact. HandleGroupExpansion expects a list built by
 * BuildForceTableModels, in which a group's values sit directly after its header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public static class ForceTableViewV2Utils
    {
        #region Properties

        /// <summary>
        /// These initializers run once, when the type is first used; on an unknown platform they
        /// use fixed colors instead of looking up application resources.
        /// </summary>
        private static Color OddRowColor { get; } = DeviceInfo.Platform != DevicePlatform.Unknown
            ? (Color)Application.Current.Resources["TableOddRow"]
            : Color.Black;

        private static Color EvenRowColor { get; } = DeviceInfo.Platform != DevicePlatform.Unknown
            ? (Color)Application.Current.Resources["TableEvenRow"]
            : Color.White;

        #endregion

        /// <summary>
        /// Colors alternate starting with the odd color, headers included: row 0 gets the odd
        /// color, row 1 the even color, row 2 the odd color again.
        /// </summary>
        public static void AddColorInterpolationToList(IList<IForceTableModel> forceTableModels)
        {
            var changedRow = false;
            foreach (var forceTableItemModel in forceTableModels)
            {
                forceTableItemModel.BackgroundColor = changedRow ? EvenRowColor : OddRowColor;
                changedRow = !changedRow;
            }
        }

        /// <summary>
        /// Copies the id, label and sequence from the core model; selectability comes from the
        /// caller.
        /// </summary>
        public static ForceTableGroupModel<IPickerValue> CreateGroupModel(PickerGroupModelCore pickerGroupModelCore,
            bool isSelectable)
        {
            return new ForceTableGroupModel<IPickerValue>
            {
                GroupId = pickerGroupModelCore.Id,
                Label = pickerGroupModelCore.Label,
                SequenceNr = pickerGroupModelCore.Sequence,
                IsSelectable = isSelectable
            };
        }

        /// <summary>
        /// Values are placed after their header in source order, and a collapsed group contributes
        /// only its header, or nothing at all when grouping is off.
        /// </summary>
        public static ObservableCollection<IForceTableModel> BuildForceTableModels(
            List<ForceTableGroupModel<IPickerValue>> sourceCollection,
            bool hasGrouping)
        {
            var targetCollection = new ObservableCollection<IForceTableModel>();

            // The ForceTable has two types of data: IPickerGroups (headers) and IPickerValue (rows /items)

            // Iterating the collection of PickerGroupModels
            foreach (var pickerGroup in sourceCollection)
            {
                // Add the current pickergroup to the table data model 
                // If it has no grouping, the PickerGroupModel instances aren't required 
                // when rendering its ListView / it's properties aren't used (Only PickerValueModel instances are).
                if (hasGrouping)
                {
                    targetCollection.Add(pickerGroup);
                }

                // Next, iterate the pickers values that are in the current group
                if (pickerGroup.IsExpanded)
                {
                    // After the values are added, the last row in the list gets BottomMargin 8,
                    // which puts a gap below each expanded group's block.
                    foreach (var value in pickerGroup.GroupItems)
                    {
                        // Value objects are shared between builds, so a margin of 8 left from an
                        // earlier build is reset here.
                        value.BottomMargin = 0;
                        // Values are indented by 20 only when they appear under a header.
                        value.LeftPadding = hasGrouping ? 20 : 0;
                        targetCollection
                            .Add(value);
                    }

                    (targetCollection.Last() as IPickerValue).BottomMargin = 8;
                }
            }

            return targetCollection;
        }

        /// <summary>
        /// The ungrouped version of the build: every value is added unindented, and the final row
        /// gets a bottom margin of 8.
        /// </summary>
        public static ObservableCollection<IForceTableModel> BuildForceFlatTableModels(List<PickerValueModelCore> values)
        {
            var targetCollection = new ObservableCollection<IForceTableModel>();

            foreach (var value in values)
            {
                value.BottomMargin = 0;
                value.LeftPadding = 0;
                targetCollection
                    .Add(value);
            }

            (targetCollection.Last() as IPickerValue).BottomMargin = 8;

            return targetCollection;
        }

        /// <summary>
        /// The caller's variable is pointed at a new list, so the old destination list itself is
        /// never changed.
        /// </summary>
        public static void DeepCopyPickerGroupCollection(List<ForceTableGroupModel<IPickerValue>> source,
            ref List<ForceTableGroupModel<IPickerValue>> destination)
        {
            destination = new List<ForceTableGroupModel<IPickerValue>>();
            foreach (var group in source)
            {
                var item = group.DeepCopy();
                destination.Add(item);
            }
        }

        /// <summary>
        /// Example: the search text " tea " becomes "TEA". In a group labelled "Drinks", which does
        /// not match, "Green tea" is kept and "Coffee" is removed. If a group's label matches, all
        /// of its values are kept.
        /// </summary>
        public static ObservableCollection<IForceTableModel> FilterGroups(
            ref List<ForceTableGroupModel<IPickerValue>> unfilteredGroups,
            ref List<ForceTableGroupModel<IPickerValue>> filteredGroups, string searchText, bool hasGrouping)
        {
            // Filtering always starts again from a fresh copy, so an earlier search never narrows
            // a later one.
            DeepCopyPickerGroupCollection(unfilteredGroups, ref filteredGroups);
            if (String.IsNullOrWhiteSpace(searchText)) return BuildForceTableModels(filteredGroups, hasGrouping);

            var normalizedSearchText = searchText.ToUpperInvariant().Trim().RemoveDiacritics();

            //Delete all non matching group-values
            foreach (var group in unfilteredGroups)
            {
                // Reads the label from the copy that has the same GroupId.
                var labelMatches = filteredGroups.FirstOrDefault(x => x.GroupId == group.GroupId).Label
                    .ToUpperInvariant().Trim().RemoveDiacritics().Contains(normalizedSearchText);

                if (!labelMatches)
                {
                    foreach (var value in group.GroupItems)
                    {
                        // Items are taken from the unfiltered group and removed from the copy, so
                        // the collection being looped over is never modified.
                        if (!value.Value.ToUpperInvariant().Trim().RemoveDiacritics().Contains(normalizedSearchText))
                            filteredGroups.FirstOrDefault(x => x.GroupId == group.GroupId).GroupItems.Remove(value);
                    }
                }
            }

            // And Delete empty groups
            filteredGroups = filteredGroups.Where(x => x.GroupItems.Count > 0).ToList();

            // filteredGroups no longer holds groups left with no values, and because it is passed
            // by ref, the caller's variable now points to that pruned list.
            return BuildForceTableModels(filteredGroups, hasGrouping);
        }

        /// <summary>
        /// Expanding or collapsing depends on the group's new IsExpanded state; in both cases the
        /// value count comes from the matching group in groupsList.
        /// </summary>
        public static void HandleGroupExpansion(ForceTableGroupModel<IPickerValue> group, List<ForceTableGroupModel<IPickerValue>> groupsList, ObservableCollection<IForceTableModel> forceTableModels)
        {
            // Reverse isExpanded property
            group.IsExpanded = !group.IsExpanded;

            // The header's position marks where the group's rows start.
            var tableViewIndex = forceTableModels.IndexOf(group);

            var values = groupsList.FirstOrDefault(x => x.GroupId == group.GroupId)?.GroupItems;

            for (int i = 0; i < values.Count; i++)
            {
                if (group.IsExpanded)
                {
                    var value = values[i];

                    // Only the last item in a group gets a specified bottommargin of 8.
                    value.BottomMargin = (i == values.Count - 1)
                                        ? 8
                                        : 0;
                    // Example: with the header at index 4 and three values, the values are
                    // inserted at 5, 6 and 7, and only the last one gets margin 8.
                    forceTableModels.Insert(tableViewIndex + i + 1, value);
                }
                else
                {
                    // Collapse the group
                    forceTableModels.RemoveAt(tableViewIndex + 1);
                }
            }

            // Finally, adjust the GroupModel's bottommargin when expanding/collapsing
            group.BottomMargin = group.IsExpanded
                                    ? 8
                                    : 0;
        }
    }
}

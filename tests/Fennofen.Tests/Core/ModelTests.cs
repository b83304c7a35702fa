/*
 * Unit tests for the Core model layer. They cover the typed Property wrapper around a stored
 * ItemProperty: parsing, edits, delayed change notification, change tracking and conversion back
 * to a model. They also cover the text-column round trip of item properties, items and profiles,
 * comparison of filter criteria, and the conversions from server DTOs and entities into picker,
 * button, filter, list and attachment models. Each test builds its own inputs and asserts only on
 * what it built, so no state is shared and the tests can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.Core
{
    /// <summary>
    /// Exercises Property&lt;T&gt; through two small subclasses. Every field starts from an
    /// ItemProperty made by Stored, so all tests see the same field identity and vary only the
    /// stored value and the read-only and required flags.
    /// </summary>
    public class PropertyTests
    {
        /// <summary>
        /// Integer field whose change delay is set per test. The synchronous tests leave it at the
        /// zero default, which is what lets them count ValueChanged right after the setter returns.
        /// </summary>
        private sealed class NumberField : Property<int?>
        {
            private readonly TimeSpan _delay;

            public NumberField(ItemProperty property, TimeSpan delay = default) : base(property) => _delay = delay;

            /// <summary>
            /// The base delay is replaced so the delay test can use 150 ms while the other
            /// NumberField tests keep zero.
            /// </summary>
            public override TimeSpan Delay => _delay;
        }

        /// <summary>
        /// Keeps the base class's delay; in these tests it is only read, never edited.
        /// </summary>
        private sealed class DateField : Property<DateTime?>
        {
            public DateField(ItemProperty property) : base(property)
            {
            }
        }

        /// <summary>
        /// Builds a Number-typed stored property with fixed id, item and label, which the
        /// model-conversion test checks again at the end. The value may be text, a JValue or null.
        /// </summary>
        private static ItemProperty Stored(object value, bool readOnly = false, bool required = false) => new ItemProperty
        {
            PropertyId = "sf12",
            ItemId = 7,
            ScreenLabel = "Count",
            ItemFieldType = ItemFieldTypeDTO.Number,
            Value = value,
            IsReadOnly = readOnly,
            IsRequired = required
        };

        /// <summary>
        /// Text that is not an integer, including empty and null, yields a null TypedValue rather
        /// than an exception, while "42" yields 42.
        /// </summary>
        [Theory]
        [InlineData("42", 42)]
        [InlineData("abc", null)]
        [InlineData("", null)]
        [InlineData(null, null)]
        public void Stored_text_is_parsed_into_the_typed_value(string stored, int? expected) =>
            Assert.Equal(expected, new NumberField(Stored(stored)).TypedValue);

        [Fact]
        public void Json_and_iso_dates_are_parsed()
        {
            // A JSON integer held as a long inside a JValue converts to int 5, and an ISO
            // timestamp without offset parses to the same year-to-second components.
            Assert.Equal(5, new NumberField(Stored(new JValue(5L))).TypedValue);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 30, 0), new DateField(Stored("2024-03-01T10:30:00")).TypedValue);
        }

        [Fact]
        public void An_edit_writes_Value_in_invariant_form_and_raises_ValueChanged_once()
        {
            // Starts from stored "1" with no delay, so every event the setter causes is raised
            // before the assertions run.
            var field = new NumberField(Stored("1"));
            var raised = 0;
            var changedNames = new List<string>();
            field.ValueChanged += (s, e) => raised++;
            field.PropertyChanged += (s, e) => changedNames.Add(e.PropertyName);

            field.TypedValue = 1234;
            // Assigning the value it already holds must not raise a second event; raised staying
            // at 1 proves the setter ignores equal assignments.
            field.TypedValue = 1234;

            // 1234 is written as "1234", with no group separator, whatever the current culture.
            Assert.Equal("1234", field.Value);
            Assert.Equal(1, raised);
            // Both the raw Value and the formatted DisplayValue must be announced, so anything
            // bound to either text refreshes.
            Assert.Contains(nameof(IProperty.Value), changedNames);
            Assert.Contains(nameof(IProperty.DisplayValue), changedNames);
        }

        [Fact]
        public void A_read_only_field_never_reports_a_change()
        {
            var field = new NumberField(Stored("1", readOnly: true));
            var raised = 0;
            field.ValueChanged += (s, e) => raised++;

            // With IsReadOnly set, the assignment raises no ValueChanged. The test does not check
            // whether the value itself changed.
            field.TypedValue = 2;

            Assert.Equal(0, raised);
        }

        [Fact]
        public async Task Edits_within_the_delay_are_reported_once_after_it()
        {
            // With a 150 ms delay, three quick edits should collapse into a single ValueChanged
            // that carries the last value.
            var field = new NumberField(Stored("1"), TimeSpan.FromMilliseconds(150));
            var raised = new TaskCompletionSource<int>();
            var count = 0;
            // TrySetResult lets the first event end the wait; any later event only increments
            // count, which the final assertion would catch.
            field.ValueChanged += (s, e) => raised.TrySetResult(++count);

            field.TypedValue = 2;
            field.TypedValue = 3;
            field.TypedValue = 4;
            // Nothing is raised while the edits are made, because the delay has not yet passed.
            Assert.Equal(0, count);

            // Waits for the first event or 3 s at most, then 300 ms more, so a stray second event
            // would still be counted.
            await Task.WhenAny(raised.Task, Task.Delay(3000));
            await Task.Delay(300);
            Assert.Equal(1, count);
            Assert.Equal("4", field.Value);
        }

        [Fact]
        public void Change_tracking_compares_with_the_loaded_value()
        {
            // IsModified compares with the value loaded at construction, not with the previous
            // edit.
            var field = new NumberField(Stored("5"));
            Assert.False(field.IsModified);

            field.TypedValue = 6;
            Assert.True(field.IsModified);

            // Going back to the loaded 5 clears IsModified, even though two edits were made.
            field.TypedValue = 5;
            Assert.False(field.IsModified);

            field.TypedValue = 8;
            // AcceptChanges makes the current value, 8, the new baseline, so the field is no
            // longer modified.
            field.AcceptChanges();
            Assert.False(field.IsModified);
        }

        [Fact]
        public void The_stored_form_carries_the_field_and_its_edited_value()
        {
            // ValueId is set after construction; the model must still carry it, together with
            // identity and label from the stored property and the edited value as invariant text
            // "77".
            var field = new NumberField(Stored("1")) { ValueId = 9 };
            field.TypedValue = 77;

            var model = field.ToItemPropertyModel();

            Assert.Equal(("sf12", 7, 9, "77", "Count", ItemFieldTypeDTO.Number), (model.PropertyId, model.ItemId, model.ValueId, model.Value, model.ScreenLabel, model.ItemFieldType));
        }
    }

    /// <summary>
    /// Round trips through the Serialized string properties: SerializeObjects fills them from the
    /// object properties, and DeserializeObjects rebuilds the objects on a fresh instance, as a
    /// database load would.
    /// </summary>
    public class ItemPropertyStorageTests
    {
        [Fact]
        public void Objects_survive_the_text_columns()
        {
            var stored = new ItemProperty
            {
                Value = new JArray(3, 5),
                SelectedValueIds = new List<int> { 3, 5 },
                SelectedExternalIds = new List<string> { "x" },
                LocationValue = new LocationValue { Latitude = 52.1, Longitude = 4.3 }
            };
            stored.SerializeObjects();

            // Only the serialized strings are copied across, so the assertions prove the objects
            // were rebuilt from text.
            var loaded = new ItemProperty
            {
                SerializedValue = stored.SerializedValue,
                SerializedSelectedValueIds = stored.SerializedSelectedValueIds,
                SerializedSelectedExternalIds = stored.SerializedSelectedExternalIds,
                SerializedLocationValue = stored.SerializedLocationValue
            };
            loaded.DeserializeObjects();

            // An array value comes back as a JArray, not as a typed list.
            Assert.Equal(new[] { 3, 5 }, ((JArray)loaded.Value).Values<int>());
            Assert.Equal(new[] { 3, 5 }, loaded.SelectedValueIds);
            Assert.Equal(new[] { "x" }, loaded.SelectedExternalIds);
            Assert.Equal(52.1, loaded.LocationValue.Latitude);
        }

        [Fact]
        public void A_text_value_comes_back_as_text_and_missing_ids_as_an_empty_list()
        {
            // A plain string must stay a string rather than turning into a JSON token.
            var stored = new ItemProperty { Value = "hello" };
            stored.SerializeObjects();
            var loaded = new ItemProperty { SerializedValue = stored.SerializedValue };

            loaded.DeserializeObjects();

            Assert.Equal("hello", loaded.Value);
            // SelectedValueIds that were never set come back as an empty list, not null.
            Assert.Empty(loaded.SelectedValueIds);
        }

        [Fact]
        public void An_item_keeps_its_fields_through_storage()
        {
            var item = new Item { Properties = new List<ItemProperty> { new ItemProperty { PropertyId = "sf2", Value = "Title" } } };
            item.SerializeProperties();

            var loaded = new Item { SerializedProperties = item.SerializedProperties };
            loaded.DeserializeProperties();

            // The property was stored as "sf2" and is found with "SF2", so GetProperty matches ids
            // without regard to case.
            Assert.Equal("Title", loaded.GetProperty("SF2").Value);
        }
    }

    public class FilterModelTests
    {
        /// <summary>
        /// Builds a filter with one sf3 criterion whose value, ValueId and selection vary per case;
        /// an omitted selection becomes an empty list.
        /// </summary>
        private static FilterModel Filter(object value, int? valueId = null, params int[] selected) => new FilterModel
        {
            Criteria = new List<ItemProperty>
            {
                new ItemProperty { PropertyId = "sf3", Value = value, ValueId = valueId, SelectedValueIds = selected.ToList() }
            }
        };

        /// <summary>
        /// Same text matches, and different text or a different ValueId does not. Selections match
        /// whatever their order (1,2 against 2,1) but not when one is a subset. A filter with
        /// criteria never matches an empty one.
        /// </summary>
        public static IEnumerable<object[]> Pairs => new[]
        {
            new object[] { Filter("a"), Filter("a"), true },
            new object[] { Filter("a"), Filter("b"), false },
            new object[] { Filter(null, 4), Filter(null, 5), false },
            new object[] { Filter(null, null, 1, 2), Filter(null, null, 2, 1), true },
            new object[] { Filter(null, null, 1), Filter(null, null, 1, 2), false },
            new object[] { Filter("a"), new FilterModel(), false }
        };

        [Theory]
        [MemberData(nameof(Pairs))]
        public void Criteria_match_by_value_value_id_and_selection(FilterModel a, FilterModel b, bool expected) =>
            Assert.Equal(expected, a.HasMatchingCriteria(b));
    }

    /// <summary>
    /// Conversions from server DTOs and stored entities into the Core models.
    /// </summary>
    public class PickerAndEntityTests
    {
        [Fact]
        public void A_server_picker_becomes_values_groups_and_paging()
        {
            var dto = new PickerModel
            {
                PickerId = "7",
                Values = new List<PickerValueModel> { new PickerValueModel { Id = 1, Label = "One", GroupId = 2 } },
                Groups = new List<PickerGroupModel> { new PickerGroupModel("B", 2) { Id = 2 }, new PickerGroupModel("A", 1) { Id = 1 } },
                Filter = new FilterDTO { CurrentPage = 0, TotalNumberOfItems = 30 }
            };

            // Each value maps Label to Value and Id to ValueId. Groups B and A come out as A then
            // B. The DTO's page 0 is reported as page 1. ContainsItems is false because only plain
            // values were sent.
            var model = PickerModelCore.FromDto(dto);

            Assert.Equal(("One", 2, 1), (model.Values[0].Value, model.Values[0].GroupId, model.Values[0].ValueId));
            Assert.Equal(new[] { "A", "B" }, model.Groups.Select(g => g.Label));
            Assert.Equal((1, 30), (model.Filter.CurrentPage, model.Filter.TotalNumberOfItems.Value));
            Assert.False(model.ContainsItems);
        }

        /// <summary>
        /// Colour 2 maps to Admin, and an unknown colour such as 99 falls back to CTA1.
        /// </summary>
        [Theory]
        [InlineData(2, ActionButtonColor.Admin)]
        [InlineData(99, ActionButtonColor.CTA1)]
        public void A_server_button_keeps_its_script_and_colour(int color, ActionButtonColor expected)
        {
            var field = ActionButtonField.FromDTO(new ActionButtonFieldDTO
            {
                FieldId = 4,
                ActionButtons = new List<ActionButtonDTO> { new ActionButtonDTO { Id = 1, ButtonCaption = "Go", ListScriptId = 8, IsButtonHidden = true, Color = color } }
            });

            var button = field.ActionButtons.Single();
            Assert.Equal((4, "Go", 8, true, expected), (field.FieldId, button.ButtonCaption, button.ListScriptId, button.IsButtonHidden, button.Color));
        }

        [Fact]
        public void Server_criteria_become_filter_fields()
        {
            // Each server Criteria becomes a filter criterion that keeps its id, ValueId and
            // selection; ItemsPerPage starts at FilterModel.PageSize.
            var filter = FilterModel.FromDto(new FilterDTO
            {
                Criterias = new List<Criteria> { new Criteria { PropertyId = "sf3", ValueId = 2, SelectedValueIds = new List<int> { 2 } } }
            });

            Assert.Equal(("sf3", (int?)2, 2), (filter.Criteria[0].PropertyId, filter.Criteria[0].ValueId, filter.Criteria[0].SelectedValueIds.Single()));
            Assert.Equal(FilterModel.PageSize, filter.ItemsPerPage);
        }

        [Fact]
        public void A_list_offers_itself_as_picker_value_grouped_by_workspace_only_when_asked()
        {
            // The expected Id 12 is the number in "list12". GroupId is the WorkspaceId only when
            // true is passed and null otherwise. An id beginning with "smartlist" marks a smart
            // list.
            var list = new ListEntity { Id = "list12", Label = "Tasks", WorkspaceId = 4 };

            Assert.Equal((12, "Tasks", (int?)4), (list.ToPickerValueModel(true).Id.Value, list.ToPickerValueModel(true).Value, list.ToPickerValueModel(true).GroupId));
            Assert.Null(list.ToPickerValueModel(false).GroupId);
            Assert.False(list.IsSmartList);
            Assert.True(new ListEntity { Id = "smartlist3" }.IsSmartList);
        }

        [Fact]
        public void A_profile_keeps_its_parts_through_the_text_columns()
        {
            // No serialize call is made: setting fields on the parts is enough for the Serialized
            // getters to carry them, and setting those strings on a new Profile rebuilds the
            // parts.
            var profile = new Profile();
            profile.ProfileInfo.Token = "t";
            profile.UserInfo.Name = "ann";
            profile.ApiInfo.ApiUrl = "http://127.0.0.1:5080/";

            var loaded = new Profile
            {
                SerializedProfileInfo = profile.SerializedProfileInfo,
                SerializedUserInfo = profile.SerializedUserInfo,
                SerializedApiInfo = profile.SerializedApiInfo
            };

            Assert.Equal(("t", "ann"), (loaded.ProfileInfo.Token, loaded.UserInfo.Name));
            // The account still matches when the user name and API URL differ only in letter case
            // and a trailing slash.
            Assert.True(loaded.IsSameAccount(new Profile { UserInfo = { Name = "ANN" }, ApiInfo = { ApiUrl = "HTTP://127.0.0.1:5080" } }));
        }

        [Theory]
        [InlineData("photo.JPG", typeof(ImageAttachment))]
        [InlineData("report.pdf", typeof(FileAttachment))]
        public void A_stored_attachment_resolves_to_its_kind_by_extension(string fileName, Type expected)
        {
            // The kind is chosen by file extension without regard to case, so "JPG" gives an
            // image. Id, ServerId and Description carry over to the resolved instance.
            var resolved = new Attachment { Id = 3, ServerId = 30, FileName = fileName, Description = "d" }.ResolveType();

            Assert.IsType(expected, resolved);
            Assert.Equal((3, (int?)30, "d"), (resolved.Id, resolved.ServerId, resolved.Description));
        }
    }
}

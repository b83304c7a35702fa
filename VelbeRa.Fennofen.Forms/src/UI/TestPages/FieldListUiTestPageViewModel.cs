/*
 * Builds an in-memory catalogue of form field view models, with one or more fields of each field
 * type, for a page that shows them as a refreshable list. The constructor creates the empty
 * Properties collection and fills it through CreateItems. It then sets a four-entry Items list and
 * fixed label and header texts. CreateItems appends labelled sections of text, number, date, time,
 * checkbox, toggle, signature, picker, attachment, relation and rich-text fields, most built from
 * an ItemProperty whose description, id and screen label share one generated name. The refresh
 * command reruns CreateItems, which appends to the existing collection instead of replacing it.
 * The shared counter _globalI sets how many fields of each repeated kind are added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Prism.Events;

namespace VelbeRa.Fennofen.Forms.UI.TestPages
{
    public class FieldListUiTestPageViewModel : FennofenViewModel
    {
        /// <summary>
        /// Holds the field view models shown on the page; each Add raises a collection-change
        /// notification, so a bound list picks up every field as CreateItems appends it.
        /// </summary>
        private ObservableCollection<IProperty> _properties;
        private string _label;
        private string _header;
        private bool _isRefreshing;
        private List<ListItemViewModel> _items;
        /// <summary>
        /// Sets how many fields of each repeated kind are generated. It starts at 3, and
        /// CreateItems sets it to 10 when it finishes. The first build therefore makes
        /// TextProperty0 to TextProperty2, and every later refresh appends TextProperty0 to
        /// TextProperty9, repeating ids already in the collection.
        /// </summary>
        private int _globalI = 3;

        public FieldListUiTestPageViewModel(
            INavigationService navigationService,
            IFeatureChecker featureChecker,
            IAnalytics analytics,
            INetworkStateService networkStateService,
            ErrorCatcher errorCatcher) : base(navigationService, analytics, errorCatcher, featureChecker, networkStateService)
        {
            // The collection must exist before CreateItems runs, because that method only calls
            // Add on it and would throw on a null reference.
            Properties = new ObservableCollection<IProperty>();
            CreateItems();
            CreateCards();
            Label = "Label";
            Header = "Header";
            IsBackButtonVisible = true;
        }

        public ObservableCollection<IProperty> Properties
        {
            get => _properties;
            set => SetProperty(ref _properties, value);
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Uses the UI-thread setter, while the other properties use SetProperty; CreateItems
            // sets it to true at the start of the whole build and to false at the end.
            set => SetPropertyOnUiThread(ref _isRefreshing, value);
        }

        public List<ListItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of this property creates a new command wrapping CreateItems; running
                // it appends another full set of fields rather than rebuilding the list.
                return MvvmCommand.FromAction(CreateItems);
            }
        }

        private void CreateCards()
        {
            // Four entries, each holding whatever GetListItemViewModel returns.
            Items = new List<ListItemViewModel>()
            {
                GetListItemViewModel(),
                GetListItemViewModel(),
                GetListItemViewModel(),
                GetListItemViewModel()
            };
        }

        public ListItemViewModel GetListItemViewModel()
        {
            return null;
        }

        private void CreateItems()
        {
            // Set before any field is added, so a bound refresh indicator is on for the whole
            // build.
            IsRefreshing = true;
            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description =
                    "1Editable 2Editable 3Editable 4Editable 5Editable 6Editable 7Editable 8Editable 9Editable 0Editable.",
                PropertyId = "Editable",
                ScreenLabel = "Editable",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));
            // Every repeated kind follows this pattern: the type name plus the loop index, for
            // example "TextProperty1", serves as description, property id and screen label.
            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(TextProperty)}{i}";
                Properties.Add(new TextProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.TEXT
                }));
            }

            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(NumberProperty)}{i}";
                Properties.Add(new NumberProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.NUMBER
                }));
            }

            // Label entries act as section headers; this one has an empty description and screen
            // label, so only its id "StartDate" tells it apart.
            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "StartDate",
                ScreenLabel = "",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));


            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(DateProperty)}{i}";
                Properties.Add(new DateProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.DATE
                }));
            }

            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(TimeProperty)}{i}";
                Properties.Add(new TimeProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.TIME
                }));
            }

            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "Selectable",
                ScreenLabel = "Selectable",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));

            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(CheckBoxProperty)}{i}";
                // Each generated checkbox starts unchecked.
                Properties.Add(new CheckBoxProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.CHECKBOX,
                    Value = false
                }));
            }

            // Two fixed read-only checkboxes follow, one holding false and one holding true, so
            // both states appear without being editable.
            Properties.Add(new CheckBoxProperty(new ItemProperty
            {
                Description = "ReadOnlyFalse",
                PropertyId = "ReadOnlyFalse",
                ScreenLabel = "ReadOnlyFalse",
                ItemFieldType = ItemFieldTypeDTO.CHECKBOX,
                Value = false,
                IsReadOnly = true
            }));

            Properties.Add(new CheckBoxProperty(new ItemProperty
            {
                Description = "ReadOnlyTrue",
                PropertyId = "ReadOnlyTrue",
                ScreenLabel = "ReadOnlyTrue",
                ItemFieldType = ItemFieldTypeDTO.CHECKBOX,
                Value = true,
                IsReadOnly = true
            }));

            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "Complex Controls",
                ScreenLabel = "Complex Controls",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));

            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(ToggleButtonProperty)}{i}";
                // Enumerable.Repeat puts the same option object into the list i + 1 times, so
                // those entries share one caption, colour and server id. For i = 2 the caption is
                // "ToggleButtonProperty2" plus "2 2 2", giving "ToggleButtonProperty22 2 2".
                Properties.Add(new ToggleButtonProperty(new ItemProperty()
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.TOGGLEBUTTON,

                    ToggleButtonOptions = new List<ToggleButtonOption>(Enumerable.Repeat(new ToggleButtonOption()
                    {
                        CaptionText = desc + string.Join(" ",
                                                  Enumerable.Repeat(string.Format("{0}", i), i + 1)),
                        Color = 1,
                        ServerId = i + new Random(DateTime.Now.Second).Next(1, 10000),
                    }, i + 1))
                }));
            }

            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(SignatureProperty)}{i}";
                Properties.Add(new SignatureProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.SIGNATURE_MODEL,
                    Value = SerializeHelper.Serialize(new SignatureModel
                    {
                        Label = desc,
                        WhoSigned = "signer"
                    })
                }, AppContainer.Resolve<IEventAggregator>()));
            }

            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "Pickers",
                ScreenLabel = "Pickers",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));

            // Resolved once and passed to the multi-select fields below; the single-select fields
            // receive the base class's Analytics property instead.
            var analytics = AppContainer.Resolve<IAnalytics>();
            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(SingleSelectProperty)}{i}";
                var property = new SingleSelectProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.SINGLESELECT,
                    PickerId = i.ToString()
                }, AppContainer.Resolve<IEventAggregator>(), DialogService, Analytics, ErrorCatcher)
                {
                    // Each picker gets its own store of three options, keyed by the same index
                    // string as the field's PickerId. Labels are the field name plus a suffix, for
                    // example "SingleSelectProperty01-1".
                    PickerStore = new PickerModel()
                    {
                        PickerId = i.ToString(),
                        Values = new List<PickerValueModel>
                        {
                            new PickerValueModel {Id = 1, Label = desc + "1-1"},
                            new PickerValueModel {Id = 2, Label = desc + "2-2"},
                            new PickerValueModel {Id = 3, Label = desc + "3-3"}
                        }
                    }
                };
                Properties.Add(property);
            }


            for (int i = 0; i < _globalI; i++)
            {
                var desc = $"{nameof(MultiSelectProperty)}{i}";
                var property = new MultiSelectProperty(new ItemProperty
                {
                    Description = desc,
                    PropertyId = desc,
                    ScreenLabel = desc,
                    ItemFieldType = ItemFieldTypeDTO.MULTISELECT,
                    PickerId = i.ToString()
                }, AppContainer.Resolve<IEventAggregator>(), DialogService, analytics, ErrorCatcher)
                {
                    // Twelve options, with labels running from "0-0" to "11-11" after the field
                    // name, give the multi-select pickers a longer list than the three options of
                    // the single-select pickers.
                    PickerStore = new PickerModel()
                    {
                        PickerId = i.ToString(),
                        Values = new List<PickerValueModel>
                        {
                            new PickerValueModel {Id = 1, Label = desc + "0-0"},
                            new PickerValueModel {Id = 2, Label = desc + "1-1"},
                            new PickerValueModel {Id = 3, Label = desc + "2-2"},
                            new PickerValueModel {Id = 3, Label = desc + "3-3"},
                            new PickerValueModel {Id = 3, Label = desc + "4-4"},
                            new PickerValueModel {Id = 3, Label = desc + "5-5"},
                            new PickerValueModel {Id = 3, Label = desc + "6-6"},
                            new PickerValueModel {Id = 3, Label = desc + "7-7"},
                            new PickerValueModel {Id = 3, Label = desc + "8-8"},
                            new PickerValueModel {Id = 3, Label = desc + "9-9"},
                            new PickerValueModel {Id = 3, Label = desc + "10-10"},
                            new PickerValueModel {Id = 3, Label = desc + "11-11"}
                        }
                    }
                };
                Properties.Add(property);
            }

            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "Attachments",
                ScreenLabel = "Attachments",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));
            // The attachment field takes a fixed string, this view model and a null third
            // argument, unlike the other fields, which wrap an ItemProperty.
            Properties.Add(new AttachmentsProperty("SF33", this, null));

            // One relation field has the value 150, and the next one has no value set, so both a
            // filled and an empty relation appear.
            Properties.Add(new ItemRelationProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "ItemRelation",
                ScreenLabel = "ItemRelation",
                Value = 150,
                ItemFieldType = ItemFieldTypeDTO.ITEM_RELATION
            }, AppContainer.Resolve<IEventAggregator>()));
            Properties.Add(new ItemRelationProperty(new ItemProperty
            {
                Description = "",
                PropertyId = "ItemRelationEmpty",
                ScreenLabel = "ItemRelationEmpty",
                ItemFieldType = ItemFieldTypeDTO.ITEM_RELATION
            }, AppContainer.Resolve<IEventAggregator>()));
            // The rich-text field's value is a complete HTML document string.
            Properties.Add(new RtfProperty(new ItemProperty()
            {
                Description = "Sample description",
                PropertyId = "RtfProperty",
                ScreenLabel = "RtfPropertySample",
                ItemFieldType = ItemFieldTypeDTO.RTF,
                Value = "<html><head></head><body><h1>Hello Rtf</h1></body></html>"
            }, AppContainer.Resolve<IEventAggregator>()));
            Properties.Add(new LabelProperty(new ItemProperty
            {
                Description = "The end",
                PropertyId = "EndList",
                ScreenLabel = "",
                ItemFieldType = ItemFieldTypeDTO.LABEL
            }));
            // Changed only after every field is added, so the constructor's build uses 3 per kind
            // and every later refresh uses 10.
            _globalI = 10;
            // Cleared last, once the final label has been appended.
            IsRefreshing = false;
        }
    }
}

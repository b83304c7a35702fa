/*
 * Field types: 0 to 24 name the base kinds, and most names after them are aliases reusing those
 * numbers, so several names can be one value; CHOICE, SINGLESELECT and SingleSelect are all 8. New
 * values come only from the 102 to 116 range. Because aliases share a value, a C# switch can hold
 * just one case label per number, and ToString on a shared value returns one of its names, not
 * necessarily the one written in code.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum ItemFieldTypeDTO
    {
        Text = 0,
        BigText = 1,
        CheckBox = 2,
        Date = 3,
        Time = 4,
        Label = 5,

        Location = 6,
        Number = 7,

        SingleSelect = 8,
        MultiSelect = 9,

        Title = 10,
        ToggleButton = 11,

        Map = 12,
        Signature = 13,

        ItemSelect = 14,
        ItemMultiSelect = 15,

        MultipleAttachments = 16,

        ActionButtons = 17,
        DateRange = 18,
        TimeRange = 19,
        ItemRelation=20,

        Rtf=21,

        Tags=22,

        ChildItems = 23,

        SingleAttachment = 24,

        /// <summary>
        /// The field type names the app switches on: the same numbers as above where they name
        /// the same kind of field, new numbers (100 on) for the others.
        /// </summary>
        TEXT = Text,
        LONGTEXT = BigText,
        CHECK = CheckBox,
        CHECKBOX = CheckBox,
        DATE = Date,
        TIME = Time,
        LABEL = Label,
        LOCATION = Location,
        Geolocation = Location,
        NUMBER = Number,
        CHOICE = SingleSelect,
        SINGLESELECT = SingleSelect,
        MULTICHOICE = MultiSelect,
        MULTISELECT = MultiSelect,
        TITLE = Title,
        TOGGLE = ToggleButton,
        TOGGLEBUTTON = ToggleButton,
        MAP = Map,
        SIGNATURE = Signature,
        Item = ItemSelect,
        ItemPicker = ItemMultiSelect,
        FILE = MultipleAttachments,
        Attachment = MultipleAttachments,
        ACTIONBUTTONS = ActionButtons,
        ITEMRELATION = ItemRelation,
        ITEM_RELATION = ItemRelation,
        RTF = Rtf,
        Html = Rtf,
        TAGS = Tags,
        INLINECHILD = ChildItems,
        List = ChildItems,
        /// <summary>
        /// The computed choice names read as the plain item pickers, 14 and 15.
        /// </summary>
        COMPUTEDCHOICE = ItemSelect,
        COMPUTEDMULTICHOICE = ItemMultiSelect,
        ACCESSLEVEL = 102,
        IMAGE = 103,
        Image = IMAGE,
        Photo = IMAGE,
        IMAGELIST = 104,
        SIGNATURE_MODEL = 105,
        ICON = 106,
        PEOPLE_PICKER_LIST = 107,
        SUBFORM = 108,
        FIELDGROUP = 109,
        VIEW_FIELDGROUP = 110,
        /// <summary>
        /// Global sits among the new numbers yet aliases Location, 6, so 111 has no name.
        /// </summary>
        Global = Location,
        Seperator = 112,
        SectionHeader = 113,
        SelectWidget = 114,
        MultipleManyToManyFieldSelection = 115,
        OneToManyWithStaticDataAsTarget = 116
    }
}

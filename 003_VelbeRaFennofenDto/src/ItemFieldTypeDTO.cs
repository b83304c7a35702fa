namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// Values run 0 to 24 without gaps. With no string converter here the numbers are written, so
    /// existing values must stay fixed.
    /// </summary>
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

        SingleAttachment = 24
    }
}

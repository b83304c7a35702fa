namespace VelbeRa.Fennofen.Dto.Enums
{
    /// <summary>
    /// Defines where the attachment is coming from.
    /// </summary>
    public enum AttachmentUploadType
    {
        /// <summary>
        /// Attachment is located on the item (the default one).
        /// </summary>
        Item = 0,

        /// <summary>
        /// Attachment is located on an inline attachment field.
        /// </summary>
        InlineAttachmentField = 1,

        /// <summary>
        /// Attachment is a script parameter.
        /// </summary>
        ScriptParameter  =2 
    }
}

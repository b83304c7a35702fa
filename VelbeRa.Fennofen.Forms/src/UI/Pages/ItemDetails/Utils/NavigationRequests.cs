/*
 * Groups small parameter types used to navigate between pages: refresh a child list, open an item
 * by server, local or smart-list id, open a child list or attachment, return an annotated file,
 * and show a required-fields popup.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class RefreshChildListNavigationBackRequest
    {
        public int ListId { get; set; }
    }
    
    public class NavigateToItemRequest
    {
        public int ServerId { get; set; }
        public int LocalId { get; set; }
        public int SmartListId { get; set; }
    }
    
    public class ChildListNavigationParameters
    {
        public InlineChildProperty Property { get; set; }
    }

    public class AttachmentNavigationRequest
    {
        public Attachment Attachment { get; set; }
        public AttachmentsProperty Property { get; set; }
    }

    /// <summary>
    /// Pairs an attachment with a local file path and description, for use after the file was
    /// annotated.
    /// </summary>
    public class AnnotatedAttachmentRequest
    {
        public Attachment Attachment { get; set; }
        public string LocalFilePath { get; set; }
        public string Description { get; set; }
    }
    
    /// <summary>
    /// Lists the required fields to show for a list, under a screen label.
    /// </summary>
    public class RequiredFieldsPopupRequest
    {
        public string ScreenLabel { get; set; }
        public ListDTO List { get; set; }
        public List<ItemProperty> RequiredFields { get; set; }
    }
}

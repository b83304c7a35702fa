/*
 * Declares the versioned data shapes for bookmarks, picker values, attachments, action buttons and
 * grid tiles. Each V1 type with converter attributes carries a ConverterKey string, a Converter
 * naming a converter type with the number 1, and a DeserializationProxy naming the unsuffixed
 * type. Later versions inherit the earlier ones, so each version holds every property below it.
 * BookmarkDTOV3's Data property takes any IBookmarkDataDTO implementation, such as the item and
 * list targets here.
 */
using System;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Processing.Converters;
using VelbeRa.Fennofen.Dto.Processing.Converters.BookmarkDataConverters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// The place a bookmark leads to: a workspace, list or item (see the implementing classes).
    /// </summary>
    public interface IBookmarkDataDTO
    {
    }

    /// <summary>
    /// Holds the item id together with its list and workspace ids, one level more than
    /// ListBookmarkDataDTOV1 holds.
    /// </summary>
    [ConverterKey("itemBookmarkDataDTO")]
    [Converter(typeof(ItemBookmarkDataDTOConverter), 1)]
    [DeserializationProxy(typeof(ItemBookmarkDataDTO))]
    public class ItemBookmarkDataDTOV1 : BaseDto, IBookmarkDataDTO
    {
        public int ItemId { get; set; }
        public int ListId { get; set; }
        public int WorkspaceId { get; set; }
    }

    [ConverterKey("listBookmarkDataDTO")]
    [Converter(typeof(ListBookmarkDataDTOConverter), 1)]
    [DeserializationProxy(typeof(ListBookmarkDataDTO))]
    public class ListBookmarkDataDTOV1 : BaseDto, IBookmarkDataDTO
    {
        public int ListId { get; set; }
        public int WorkspaceId { get; set; }
    }

    [ConverterKey("pickerValueModel")]
    [Converter(typeof(PickerValueModelConverter), 1)]
    [DeserializationProxy(typeof(PickerValueModel))]
    public class PickerValueModelV1 : BaseDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids in this file, so a picker value can exist without any
        /// group.
        /// </summary>
        public int? GroupId { get; set; }
        public string Label { get; set; }
        public int SequenceNr { get; set; }
    }

    /// <summary>
    /// A bookmark: what it points to (ResourceType, ResourceId) and its title.
    /// </summary>
    public class BookmarkDTOV1 : BaseDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ResourceType ResourceType { get; set; }
        /// <summary>
        /// ResourceId is a string while Id is an int, so the target's id is kept as text whatever
        /// ResourceType names.
        /// </summary>
        public string ResourceId { get; set; }
        public string ResourceUrl { get; set; }
    }

    /// <summary>
    /// Version 2 adds where the bookmark was made.
    /// </summary>
    public class BookmarkDTOV2 : BookmarkDTOV1
    {
        public BookmarkContextType ContextType { get; set; }
        /// <summary>
        /// Nullable, so a V2 bookmark may have no workspace id whatever its ContextType is.
        /// </summary>
        public int? WorkspaceId { get; set; }
    }

    /// <summary>
    /// Version 3 adds the typed target (Item/List/WorkspaceBookmarkDataDTO and their subclasses).
    /// </summary>
    public class BookmarkDTOV3 : BookmarkDTOV2
    {
        /// <summary>
        /// Typed as the interface, so the object can be any IBookmarkDataDTO implementation;
        /// reaching ItemId or ListId needs a type check or cast.
        /// </summary>
        public IBookmarkDataDTO Data { get; set; }
    }

    public class AttachmentDTOV1 : BaseDto
    {
        public int Id { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreatedBy { get; set; }
        public string Filename { get; set; }
        /// <summary>
        /// An int, so the largest size it can hold is 2,147,483,647.
        /// </summary>
        public int FileSize { get; set; }
    }

    /// <summary>
    /// A file to attach to an item, its content base64-encoded in JSON.
    /// </summary>
    public class AttachmentUploadRequestV1 : BaseDto
    {
        public int ItemId { get; set; }
        public int ListId { get; set; }
        public string Filename { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// A button that runs a list script.
    /// </summary>
    public class ActionButtonDTOV1 : BaseDto
    {
        public int Id { get; set; }
        public string ButtonCaption { get; set; }
        public int ListScriptId { get; set; }
        public int ScriptId { get; set; }
        public bool HasParameters { get; set; }
        public bool IsButtonHidden { get; set; }
    }

    /// <summary>
    /// DtoVersion names the class itself with version 1; the class adds no members to
    /// ActionButtonDTO.
    /// </summary>
    [DtoVersion(typeof(ToolBarActionButtonDTO), 1)]
    public class ToolBarActionButtonDTO : ActionButtonDTO
    {
    }

    [DtoVersion(typeof(WelcomePageContentGridTileDTO), 1)]
    public class WelcomePageContentGridTileDTO : GridTileDTO
    {
        public WelcomePageContentGridTileDTO()
        {
            // Set in the constructor, so a new tile already reports the kind matching its class
            // without the caller assigning it.
            Type = GridTileType.WelcomePageContentGridTile;
        }
    }

    [DtoVersion(typeof(WorkspaceContentGridTileDTO), 1)]
    public class WorkspaceContentGridTileDTO : GridTileDTO
    {
        public WorkspaceContentGridTileDTO()
        {
            // Same pattern: the constructor fixes the kind for this class.
            Type = GridTileType.WorkspaceContentGridTile;
        }
    }

    [DtoVersion(typeof(ShortcutGridTileDTO), 1)]
    public class ShortcutGridTileDTO : GridTileDTO
    {
        public ShortcutGridTileDTO()
        {
            // Same pattern: the constructor fixes the kind for this class.
            Type = GridTileType.ShortcutGridTile;
        }
    }
}

/*
 * Converts item bookmark data between the version 1 class and the latest class. It picks the class
 * to read the source as from its DtoVersion, creates the target class for the requested version,
 * copies the ids all versions share, and fills ItemType only when the target is past version 1.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto.Processing.Converters.BookmarkDataConverters
{
    internal class ItemBookmarkDataDTOConverter : BaseConverter<ItemBookmarkDataDTO, ItemBookmarkDataDTOV1>
    {

        public ItemBookmarkDataDTOConverter() { }

        public ItemBookmarkDataDTOConverter(Dictionary<int, Type> classes, Type latest, int version) : base(classes, latest, version) { }

        internal override ItemBookmarkDataDTOV1 GetFromDto(BaseDto dto)
        {
            // Any version other than 1, including 0 or a higher number, is read as the latest
            // class.
            if (dto.DtoVersion == 1)
            {
                return dto.ToType<ItemBookmarkDataDTOV1>();
            }
            return dto.ToType<ItemBookmarkDataDTO>();
        }

        internal override ItemBookmarkDataDTOV1 GetToDto(int version, ItemBookmarkDataDTOV1 fromDto)
        {
            if (version == 1)
            {
                return new ItemBookmarkDataDTOV1();
            }
            return new ItemBookmarkDataDTO();
        }

        internal override void SetCommonProperties(ItemBookmarkDataDTOV1 fromDto, ItemBookmarkDataDTOV1 toDto)
        {
            toDto.ItemId = fromDto.ItemId;
            toDto.ListId = fromDto.ListId;
            toDto.WorkspaceId = fromDto.WorkspaceId;
           
        }

        internal override void SetVersionSpecificProperties(int version, ItemBookmarkDataDTOV1 fromDto, ItemBookmarkDataDTOV1 toDto)
        {
            if (version > 1)
            {
                // A source older than version 2 has no ItemType to copy, so a version 1 bookmark
                // converted to version 2 comes out with ItemType Action, 5; newer sources keep
                // their own value.
                toDto.ToType<ItemBookmarkDataDTO>().ItemType = fromDto.DtoVersion < 2 ? ItemType.Action : fromDto.ToType<ItemBookmarkDataDTO>().ItemType;

            }
        }
    }
}

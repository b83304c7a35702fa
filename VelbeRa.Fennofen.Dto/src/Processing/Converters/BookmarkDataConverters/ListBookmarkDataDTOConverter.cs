/*
 * Converts list bookmark data between the version 1 class and the latest class on the same scheme
 * as the item bookmark converter: source class chosen by DtoVersion, target class by requested
 * version, ListId and WorkspaceId copied, ItemType filled only for targets past version 1.
 */
using System;
using System.Collections.Generic;

namespace VelbeRa.Fennofen.Dto.Processing.Converters.BookmarkDataConverters
{
    internal class ListBookmarkDataDTOConverter : BaseConverter<ListBookmarkDataDTO, ListBookmarkDataDTOV1>
    {

        public ListBookmarkDataDTOConverter() { }

        public ListBookmarkDataDTOConverter(Dictionary<int, Type> classes, Type latest, int version) : base(classes, latest, version) { }

        internal override ListBookmarkDataDTOV1 GetFromDto(BaseDto dto)
        {

            if (dto.DtoVersion == 1)
            {
                return dto.ToType<ListBookmarkDataDTOV1>();
            }
            return dto.ToType<ListBookmarkDataDTO>();
        }

        internal override ListBookmarkDataDTOV1 GetToDto(int version, ListBookmarkDataDTOV1 fromDto)
        {

            // Every version but 1 yields the latest class.
            if (version == 1)
            {
                return new ListBookmarkDataDTOV1();
            }
            return new ListBookmarkDataDTO();
        }

        internal override void SetCommonProperties(ListBookmarkDataDTOV1 fromDto, ListBookmarkDataDTOV1 toDto)
        {
            toDto.ListId = fromDto.ListId;
            toDto.WorkspaceId = fromDto.WorkspaceId;

        }

        internal override void SetVersionSpecificProperties(int version, ListBookmarkDataDTOV1 fromDto, ListBookmarkDataDTOV1 toDto)
        {
            if (version > 1)
            {
                // Sources before version 2 default to ItemType.Action, 5; newer sources pass their
                // own ItemType.
                toDto.ToType<ListBookmarkDataDTO>().ItemType = fromDto.DtoVersion < 2 ? ItemType.Action : fromDto.ToType<ListBookmarkDataDTO>().ItemType;

            }
        }
    }
}

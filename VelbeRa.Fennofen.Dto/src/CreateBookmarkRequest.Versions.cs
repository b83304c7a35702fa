using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents request for creating new bookmark.
    /// </summary>
    [ConverterKey("createBookmarkRequest")]
    [Converter(typeof(CreateBookmarkRequestConverter), 1)]
    [DeserializationProxy(typeof(CreateBookmarkRequest))]
    public class CreateBookmarkRequestV1 : BaseDto
    {
        /// <summary>
        /// OBSOLETE! (!= used only for backward compatibility)
        /// Hierarchical identifier of the resource/place to bookmark.
        /// 
        /// Resource types:
        /// A) Workspace                -- no resource-id, resource-url needs to be provided and start with >> ws::[ws-name]
        /// B) Navigation group         -- WS resource-id/nav. name as identifier
        /// C) Navigation group entry   -- WS resource-id/nav. name/entry number as identifier (creation of bookmarks only)
        /// D) Desktop top              -- "_" does not allow bookmarks
        /// E) Desktop bottom           -- "#"  does not allows bookmarks
        /// F) List                     -- WS resource-id/nav. name/entry number/list ID as identifier or list ID as It is
        /// G) Item                     -- WS resource-id/nav. name/entry number/[list identifier]/item ID as identifier or item ID itself
        /// H) Item create              -- Not able to bookmark (create item action)
        /// I) Parent/child item        -- Not able to bookmark   
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// OBSOLETE!
        /// Only usable when rebendering a screen from bookmark, dunno if this is 
        /// used anywhere.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Normalized URL containing all enough information (by itself) to 
        /// summon up the screen and prepopulate it with default values.
        /// </summary>
        public string ResourceUrl { get; set; }
    }

    /// <summary>
    /// Version 2 adds WorkspaceId, which is nullable, so that "no workspace" can be told apart from
    /// id 0.
    /// </summary>
    [ConverterKey("createBookmarkRequest")]
    public partial class CreateBookmarkRequest : CreateBookmarkRequestV1
    {
        /// <summary>
        /// Id of the workspace into which the bookmark is supposed to be put                                
        /// </summary>
        public int? WorkspaceId { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    /// <summary>
    /// The base test attributes cover deserialization of version 1 and round trips of both
    /// versions.
    /// </summary>
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--version 2", TestScenarios.SerializationRoundTrip)]
    internal class CreateBookmarkRequestConverter : BaseConverter<CreateBookmarkRequest, CreateBookmarkRequestV1>
    {
        public CreateBookmarkRequestConverter()
        { }
            public CreateBookmarkRequestConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override CreateBookmarkRequestV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<CreateBookmarkRequestV1>(dto);
                default:
                    return BaseDtoExtension.ToType<CreateBookmarkRequest>(dto);
            }
        }

        internal override CreateBookmarkRequestV1 GetToDto(int version, CreateBookmarkRequestV1 dto)
        {
            switch (version)
            {
                case 1:
                    return new CreateBookmarkRequestV1();
                default:
                    return new CreateBookmarkRequest();
            }
        }

        internal override void SetCommonProperties(CreateBookmarkRequestV1 fromDto, CreateBookmarkRequestV1 toDto)
        {
            toDto.ResourceId = fromDto.ResourceId;
            toDto.ParentId = fromDto.ParentId;
            toDto.ResourceUrl = fromDto.ResourceUrl;
        }

        internal override void SetVersionSpecificProperties(int version, CreateBookmarkRequestV1 fromDto, CreateBookmarkRequestV1 toDto)
        {
            // The target must be cast to CreateBookmarkRequest here, because GetToDto returns the
            // base type.
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<CreateBookmarkRequest>(toDto);
                // A version 1 source has no workspace, so the target gets null rather than 0.
                toDtoV2.WorkspaceId = fromDto.DtoVersion == 1 ? null : BaseDtoExtension.ToType<CreateBookmarkRequest>(fromDto).WorkspaceId;
            }
        }
    }
}

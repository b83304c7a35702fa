using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// This class represents item.
    /// </summary>
    [ConverterKey("itemDTO")]
    [Converter(typeof(ItemDTOConverter), 1)]
    [DeserializationProxy(typeof(ItemDTO))]
    public class ItemDTOV1 : BaseDto
    {
        /// <summary>
        /// Gets or sets action button fields.
        /// </summary>
        public List<ActionButtonFieldDTO> ActionButtonFields { get; set; }

        /// <summary>
        /// Gets or sets attachments.
        /// </summary>
        public List<AttachmentDTO> Attachments { get; set; } = new List<AttachmentDTO>();

        /// <summary>
        /// Gets or sets audit information.
        /// </summary>
        public AuditDTO Audit { get; set; }

        /// <summary>
        /// Gets or sets comments.
        /// </summary>
        public List<CommentDTO> Comments { get; set; } = new List<CommentDTO>();

        /// <summary>
        /// Gets or sets item identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets list identifier.
        /// </summary>
        public int? ListId { get; set; }

        /// <summary>
        /// Used to display full list name as "list.name" in translated screens
        /// </summary>
        public string ListName { get; set; }

        /// <summary>
        /// A missing NotModified value is populated as false during deserialization.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool NotModified { get; set; }

        /// <summary>
        /// Gets or sets parent identifier.
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Gets or sets item properties.
        /// </summary>
        public List<ItemPropertyDTO> Properties { get; set; } = new List<ItemPropertyDTO>();

        /// <summary>
        /// Gets or sets tabs info.
        /// </summary>
        public List<TabInfoDTO> TabsInfo { get; set; } = new List<TabInfoDTO>();

        /// <summary>
        /// Gets or sets template list identifier.
        /// </summary>
        public int TemplateListId { get; set; }

        /// <summary>
        /// Gets or sets item title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets collection of tool bar action buttons.
        /// </summary>
        public List<List<ToolBarActionButtonDTO>> ToolBarActionButtons { get; set; } = new List<List<ToolBarActionButtonDTO>>();
    }

    /// <summary>
    /// The item versions form a chain V1 to V4, then ItemDTO as version 5. Each converter block
    /// below handles exactly one step.
    /// </summary>
    [ConverterKey("itemDTO")]
    public class ItemDTOV2 : ItemDTOV1
    {
        /// <summary>
        /// Whether item properties are read-only or editable
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Whether the returned item has fully loaded all properties or not.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool IsFullyLoaded { get; set; }
    }

    [ConverterKey("itemDTO")]
    public class ItemDTOV3 : ItemDTOV2
    {
        /// <summary>
        /// Name of the workspace of the reference list;
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string WorkspaceName { get; set; }
    }

    [ConverterKey("itemDTO")]
    public class ItemDTOV4 : ItemDTOV3
    {
        /// <summary>
        /// Gets or sets whether current user can delete the item or not.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool CanDelete { get; set; }
    }

    /// <summary>
    /// ChildItems nest the newest type recursively. They are not converted when the parent changes
    /// version.
    /// </summary>
    [ConverterKey("itemDTO")]
    public partial class ItemDTO : ItemDTOV4
    {
        /// <summary>
        /// Gets or sets whether the item has child items.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool HasChildren { get; set; }

        /// <summary>
        /// Gets or sets the child items.
        /// </summary>
        public List<ItemDTO> ChildItems { get; set; } = new List<ItemDTO>();
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "Version 2", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(3, "Version 3", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(4, "Version 4", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(5, "--Version 5", TestScenarios.SerializationRoundTrip)]
    internal class ItemDTOConverter : BaseConverter<ItemDTO, ItemDTOV1>
    {
        public ItemDTOConverter()
        { }
            public ItemDTOConverter(
            System.Collections.Generic.            Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override ItemDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<ItemDTOV1>(dto);
                case 2:
                    return BaseDtoExtension.ToType<ItemDTOV2>(dto);
                case 3:
                    return BaseDtoExtension.ToType<ItemDTOV3>(dto);
                case 4:
                    return BaseDtoExtension.ToType<ItemDTOV4>(dto);
                default:
                    return BaseDtoExtension.ToType<ItemDTO>(dto);
            }
        }

        internal override ItemDTOV1 GetToDto(int version, ItemDTOV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ItemDTOV1();
                case 2:
                    return new ItemDTOV2();
                case 3:
                    return new ItemDTOV3();
                case 4:
                    return new ItemDTOV4();
                default:
                    return new ItemDTO();
            }
        }

        /// <summary>
        /// The lists are handed over by reference, so the source and the target share them.
        /// </summary>
        internal override void SetCommonProperties(ItemDTOV1 fromDto, ItemDTOV1 toDto)
        {
            toDto.ActionButtonFields = fromDto.ActionButtonFields;
            toDto.Attachments = fromDto.Attachments;
            toDto.Audit = fromDto.Audit;
            toDto.Comments = fromDto.Comments;
            toDto.Id = fromDto.Id;
            toDto.ListId = fromDto.ListId;
            toDto.ListName = fromDto.ListName;
            toDto.NotModified = fromDto.NotModified;
            toDto.ParentId = fromDto.ParentId;
            toDto.Properties = fromDto.Properties;
            toDto.TabsInfo = fromDto.TabsInfo;
            toDto.TemplateListId = fromDto.TemplateListId;
            toDto.Title = fromDto.Title;
            toDto.ToolBarActionButtons = fromDto.ToolBarActionButtons;
            // The second assignment repeats the one above it and does not change the result.
            toDto.ToolBarActionButtons = fromDto.ToolBarActionButtons;
        }

        internal override void SetVersionSpecificProperties(int version, ItemDTOV1 fromDto,
            ItemDTOV1 toDto)
        {
            // The blocks are cumulative, so the target type must be at least the version each
            // block casts to.
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<ItemDTOV2>(toDto);
                // Sources from version 1 carry neither flag, so both default to false.
                toDtoV2.IsReadOnly = fromDto.DtoVersion == 1 ? false : BaseDtoExtension.ToType<ItemDTOV2>(fromDto).IsReadOnly;
                toDtoV2.IsFullyLoaded = fromDto.DtoVersion == 1 ? false : BaseDtoExtension.ToType<ItemDTOV2>(fromDto).IsFullyLoaded;
            }

            if (version > 2)
            {
                // Sources below version 3 have no WorkspaceName and get an empty string, which
                // matches the DefaultValue.
                if (fromDto.DtoVersion < 3)
                {
                    BaseDtoExtension.ToType<ItemDTOV3>(toDto).WorkspaceName = string.Empty;
                }
                else
                {
                    var toDtoV3 = BaseDtoExtension.ToType<ItemDTOV3>(toDto);
                    toDtoV3.WorkspaceName = BaseDtoExtension.ToType<ItemDTOV3>(fromDto).WorkspaceName;
                }
            }

            if (version > 3)
            {
                var toDtoV4 = BaseDtoExtension.ToType<ItemDTOV4>(toDto);
                toDtoV4.CanDelete = fromDto.DtoVersion <= 3 ? false : BaseDtoExtension.ToType<ItemDTOV4>(fromDto).CanDelete;
            }

            if (version > 4)
            {
                var toDtoV5 = BaseDtoExtension.ToType<ItemDTO>(toDto);
                // Older sources get no children and a fresh empty list, so ChildItems is never
                // null for them.
                toDtoV5.HasChildren = fromDto.DtoVersion < 5 ? false : BaseDtoExtension.ToType<ItemDTO>(fromDto).HasChildren;
                toDtoV5.ChildItems = fromDto.DtoVersion < 5 ? new List<ItemDTO>() : BaseDtoExtension.ToType<ItemDTO>(fromDto).ChildItems;
            }
        }
    }
}

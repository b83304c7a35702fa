using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// Version 1 of the list message. Its key and converter cover all seven list versions.
    /// </summary>
    [ConverterKey("listDTO")]
    [Converter(typeof(ListDTOVersionConverter), 1)]
    [DeserializationProxy(typeof(ListDTO))]
    public class ListDTOV1 : BaseDto
    {
        /// <summary>
        ///     Information about normal list screen creation item
        /// </summary>
        public CreateItemInfoDTO CreateItemInfo { get; set; }
        
        /// <summary>
        ///     BackendListId = list.TemplateList.BackendId
        /// </summary>
        public int ServerListId { get; set; }

        /// <summary>
        ///     Template list identifier.
        /// </summary>
        public int TemplateListId { get; set; }

        /// <summary>
        ///     Identifier of a list in the FENNOFEN Solution.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     Code attribute of list.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        ///     List label (name).
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        ///     WorkSpace name.
        /// </summary>
        public string WorkspaceName { get; set; }

        /// <summary>
        ///     List columns.
        /// </summary>
        public List<ColumnDTO> Columns { get; set; }

        /// <summary>
        ///     List picker values
        /// </summary>
        public Dictionary<int, List<string>> PickersValues { get; set; } = new Dictionary<int, List<string>>();

        /// <summary>
        /// Indicates if the map is available
        /// </summary>
        public bool IsMapAvailable { get; set; }

        /// <summary>
        /// List Tabs
        /// </summary>
        public List<TabModel> Tabs { get; set; }

        /// <summary>
        /// List of nested child lists associated with any item of this list.
        /// </summary>
        public List<NestedListInfo> NestedLists { get; set; } = new List<NestedListInfo>();

        /// <summary>
        /// When creating a child item, this contains information about the child list.
        /// </summary>
        public ChildItemInfoDTO CreateChildItemInfo { get; set; }

        /// <summary>
        /// Determines whether the comments tab can be displayed for this list. Available only if this is a SharePoint list.
        /// </summary>
        public bool AreCommentsAvailable { get; set; }

        /// <summary>
        /// Determines whether the attachments tab can be displayed for this list. Available only if this is a SharePoint list.
        /// </summary>
        public bool AreAttachmentsAvailable { get; set; }
    }

    /// <summary>
    /// Version 2 hides CreateItemInfo with another type. The converter copies the version 1
    /// CreateItemInfo separately from the version 2 one.
    /// </summary>
    [ConverterKey("listDTO")]
    public class ListDTOV2 : ListDTOV1
    {
        /// <summary>
        ///     Information about simplifed item creation info for this list
        /// </summary>
        public new SimpleItemCreationInfoDTO CreateItemInfo { get; set; }

        /// <summary>
        ///     Currently selected (open) WorkSpace identifier.
        /// </summary>
        public int? WorkspaceId { get; set; }
    }

    [ConverterKey("listDTO")]
    public class ListDTOV3 : ListDTOV2
    {
        /// <summary>
        ///     Indicates whether the list allows also new attachment creation.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool AreAttachmentsAvailableForCreation { get; set; }

        /// <summary>
        ///     Indicates whether new attachments upload is supported also on CNI (Construction Site). 
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool AreAttachmentsAvailableOnCni { get; set; }
    }

    [ConverterKey("listDTO")]
    public class ListDTOV4 : ListDTOV3
    {
        /// <summary>
        ///     Indicates whether the list includes also items from associated remote FENNOFEN instance.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool IncludeItemsFromInstance { get; set; }
    }

    [ConverterKey("listDTO")]
    public class ListDTOV5 : ListDTOV4
    {
        /// <summary>
        ///     Property indicating whether attachments tab
        ///     is read only and allows upload/download only
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool IsAttachmentsTabReadOnly { get; set; }
    }

    [ConverterKey("listDTO")]
    public class ListDTOV6 : ListDTOV5
    {
        /// <summary>
        ///     Enriches master list with toolbarActionButtons
        ///     as buttons are moved from Tab to List
        /// </summary>
        public List<ToolBarActionButtonDTO> ToolBarActionButtons { get; set; } = new List<ToolBarActionButtonDTO>();
    }

    /// <summary>
    /// This is the newest, version 7 shape.
    /// </summary>
    [ConverterKey("listDTO")]
    public partial class ListDTO : ListDTOV6
    {
        /// <summary>
        ///     Indicated whether list or provider item type
        /// </summary>
        public ItemType ItemType { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.CustomValidation | TestScenarios.CustomSerialization)]
    [ConverterTest(2, "--Version 2", TestScenarios.Serialization)]
    [ConverterTest(3, "--Version 3", TestScenarios.Serialization)]
    [ConverterTest(4, "--Version 4", TestScenarios.Serialization)]
    [ConverterTest(5, "--Version 5", TestScenarios.Serialization)]
    [ConverterTest(6, "--Version 6", TestScenarios.Serialization)]
    [ConverterTest(7, "--Version 7", TestScenarios.Serialization)]
    internal class ListDTOVersionConverter : BaseConverter<ListDTO, ListDTOV1>
    {
        public ListDTOVersionConverter()
        { }

        public ListDTOVersionConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        /// <summary>
        /// Each block adds one version's fields. A version 7 target runs all six blocks in order.
        /// </summary>
        internal override void SetVersionSpecificProperties(int version, ListDTOV1 fromDto, ListDTOV1 toDto)
        {
            if (version > 1)
            {
                var toDtoV2 = BaseDtoExtension.ToType<ListDTOV2>(toDto);
                // Sources from version 1 have neither value, so both become null.
                toDtoV2.CreateItemInfo = fromDto.DtoVersion == 1 ? null : BaseDtoExtension.ToType<ListDTOV2>(fromDto).CreateItemInfo;
                toDtoV2.WorkspaceId = fromDto.DtoVersion == 1 ? null : BaseDtoExtension.ToType<ListDTOV2>(fromDto).WorkspaceId;
            }

            if (version > 2)
            {
                var toDtoV3 = BaseDtoExtension.ToType<ListDTOV3>(toDto);
                toDtoV3.AreAttachmentsAvailableForCreation = fromDto.DtoVersion <= 2 ? false : BaseDtoExtension.ToType<ListDTOV3>(fromDto).AreAttachmentsAvailableForCreation;
                toDtoV3.AreAttachmentsAvailableOnCni = fromDto.DtoVersion <= 2 ? false : BaseDtoExtension.ToType<ListDTOV3>(fromDto).AreAttachmentsAvailableOnCni;
            }

            if (version > 3)
            {
                var toDtoV4 = BaseDtoExtension.ToType<ListDTOV4>(toDto);
                toDtoV4.IncludeItemsFromInstance = fromDto.DtoVersion <= 3 ? false : BaseDtoExtension.ToType<ListDTOV4>(fromDto).IncludeItemsFromInstance;
            }

            if (version > 4)
            {
                var toDtoV5 = BaseDtoExtension.ToType<ListDTOV5>(toDto);
                toDtoV5.IsAttachmentsTabReadOnly = fromDto.DtoVersion <= 4 ? false : BaseDtoExtension.ToType<ListDTOV5>(fromDto).IsAttachmentsTabReadOnly;
            }

            if (version > 5)
            {
                var toDtoV6 = BaseDtoExtension.ToType<ListDTOV6>(toDto);
                // Sources at version 5 or below get an empty button list rather than null.
                toDtoV6.ToolBarActionButtons = fromDto.DtoVersion <= 5 ? new List<ToolBarActionButtonDTO>() : BaseDtoExtension.ToType<ListDTOV6>(fromDto).ToolBarActionButtons;
            }

            if (version > 6)
            {
                var toDtoV7 = BaseDtoExtension.ToType<ListDTO>(toDto);
                // Sources at version 6 or below default ItemType to Action.
                toDtoV7.ItemType = fromDto.DtoVersion <= 6 ? ItemType.Action : BaseDtoExtension.ToType<ListDTO>(fromDto).ItemType;
            }
        }

        /// <summary>
        /// Only the version 1 fields are copied here, including the version 1 CreateItemInfo.
        /// The version 2 CreateItemInfo is left to the version block above.
        /// </summary>
        internal override void SetCommonProperties(ListDTOV1 fromDto, ListDTOV1 toDto)
        {
            toDto.CreateItemInfo = fromDto.CreateItemInfo;
            toDto.ServerListId = fromDto.ServerListId;
            toDto.TemplateListId = fromDto.TemplateListId;
            toDto.Id = fromDto.Id;
            toDto.Code = fromDto.Code;
            toDto.Label = fromDto.Label;
            toDto.WorkspaceName = fromDto.WorkspaceName;
            toDto.Columns = fromDto.Columns;
            toDto.PickersValues = fromDto.PickersValues;
            toDto.IsMapAvailable = fromDto.IsMapAvailable;
            toDto.Tabs = fromDto.Tabs;
            toDto.NestedLists = fromDto.NestedLists;
            toDto.CreateChildItemInfo = fromDto.CreateChildItemInfo;
            toDto.AreCommentsAvailable = fromDto.AreCommentsAvailable;
            toDto.AreAttachmentsAvailable = fromDto.AreAttachmentsAvailable;
        }

        /// <summary>
        /// Versions 1 to 6 each map to their own type. Anything else maps to ListDTO.
        /// </summary>
        internal override ListDTOV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    return BaseDtoExtension.ToType<ListDTOV1>(dto);
                case 2:
                    return BaseDtoExtension.ToType<ListDTOV2>(dto);
                case 3:
                    return BaseDtoExtension.ToType<ListDTOV3>(dto);
                case 4:
                    return BaseDtoExtension.ToType<ListDTOV4>(dto);
                case 5:
                    return BaseDtoExtension.ToType<ListDTOV5>(dto);
                case 6:
                    return BaseDtoExtension.ToType<ListDTOV6>(dto);
                default:
                    return BaseDtoExtension.ToType<ListDTO>(dto);
            }
        }

        /// <summary>
        /// This creates an empty target for the requested version. Any version above 6 gets
        /// ListDTO.
        /// </summary>
        internal override ListDTOV1 GetToDto(int version, ListDTOV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new ListDTOV1();
                case 2:
                    return new ListDTOV2();
                case 3:
                    return new ListDTOV3();
                case 4:
                    return new ListDTOV4();
                case 5:
                    return new ListDTOV5();
                case 6:
                    return new ListDTOV6();
                default:
                    return new ListDTO();
            }
        }
    }
}

using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// One tab (or step) of the item screen: its fields, or the child list it shows.
    /// </summary>
    [DtoVersion(typeof(TabModel), 1)]
    public class TabModel : BaseDto
    {
        public string TabId { get; set; }
        public string TabName { get; set; }
        public TabDisplayType DisplayType { get; set; }
        public TabType TabType { get; set; }
        public int ListId { get; set; }
        public List<string> FieldIds { get; set; } = new List<string>();
        public List<int> ActionButtonFieldIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// A tab's state on one item.
    /// </summary>
    [DtoVersion(typeof(TabInfoDTO), 1)]
    public class TabInfoDTO : BaseDto
    {
        public string TabId { get; set; }
        public bool IsHidden { get; set; }
    }

    [DtoVersion(typeof(NestedListInfo), 1)]
    public class NestedListInfo : BaseDto
    {
        public int ListId { get; set; }
        public string Label { get; set; }
    }

    [DtoVersion(typeof(CreateItemInfoDTO), 1)]
    public class CreateItemInfoDTO : CreateItemModel
    {
    }

    [DtoVersion(typeof(SimpleItemCreationInfoDTO), 1)]
    public class SimpleItemCreationInfoDTO : BaseDto
    {
        /// <summary>
        /// Only an explicit false shows the create button.
        /// </summary>
        public bool? HideCreateButton { get; set; }
    }

    /// <summary>
    /// The child lists an item of the list can create children in.
    /// </summary>
    public class ChildItemInfoDTO : List<CreateChildItemModel>
    {
    }

    [DtoVersion(typeof(StateTransitionDTO), 1)]
    public class StateTransitionDTO : BaseDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int ListScriptId { get; set; }
        public StateTransitionActionTypeDTO ActionType { get; set; }
        public ScriptParameterResponse ScriptParameterResponse { get; set; }
    }

    [DtoVersion(typeof(AuditDTO), 1)]
    public class AuditDTO : AuditModel
    {
    }

    /// <summary>
    /// A topic of an audit: its questions and sub-topics.
    /// </summary>
    [DtoVersion(typeof(TopicModel), 1)]
    public class TopicModel : BaseDto
    {
        public string ScreenLabel { get; set; }
        public List<QuestionModel> Questions { get; set; } = new List<QuestionModel>();
        public List<TopicModel> Topics { get; set; } = new List<TopicModel>();
    }

    /// <summary>
    /// One filter condition on a field.
    /// </summary>
    [DtoVersion(typeof(Criteria), 1)]
    public class Criteria : BaseDto
    {
        public string PropertyId { get; set; }
        public object Value { get; set; }
        public int? ValueId { get; set; }
        public List<int> SelectedValueIds { get; set; } = new List<int>();
        public List<string> SelectedExternalIds { get; set; } = new List<string>();
    }

    public class ToggleButtonOption
    {
        public int ServerId { get; set; }
        public string CaptionText { get; set; }
        public int Color { get; set; }
    }

    /// <summary>
    /// A list entry of a navigation menu group.
    /// </summary>
    [DtoVersion(typeof(NavigationMenuNode), 1)]
    public class NavigationMenuNode : NavigationMenuItem
    {
    }

    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }
}

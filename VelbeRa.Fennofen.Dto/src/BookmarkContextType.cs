/*
 * Bookmark context kinds, serialized by member name in JSON; None is 0, the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VelbeRa.Fennofen.Dto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BookmarkContextType
    {
        None,
        Item,
        WorkspaceList,
        WorkspaceSelection,
        DashboardItem,
        DashboardSelection
    }
}

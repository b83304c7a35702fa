/*
 * Grid tile kinds, serialized by name; these names are the strings GridTileDTOConverter switches
 * on.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VelbeRa.Fennofen.Dto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GridTileType
    {
        BookmarkGridTile = 0,
        WorkspaceContentGridTile = 1,
        WelcomePageContentGridTile = 2,
        ShortcutGridTile = 3
    }
}

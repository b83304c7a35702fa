/*
 * Grid kinds, serialized by member name in JSON, numbered 0 to 2.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace VelbeRa.Fennofen.Dto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GridType
    {
        DashboardCoverPage = 0,
        WorkspaceCoverPage = 1,
        WelcomePage = 2
    }
}

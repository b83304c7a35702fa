/*
 * Item kinds, serialized by name; numbering starts at 1 and skips 3, so default(ItemType), 0, has
 * no name. The bookmark converters fall back to Action, 5.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VelbeRa.Fennofen.Dto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemType
    {
        Objective = 1,
        Strategy = 2,
        Mission = 4,
        Action = 5,
        Issue = 6,
        Risk = 7,
        Project = 8,
        Meeting = 9,
        BusinessProcess = 10,
        Bug = 11,
        ChangeRequest = 12,
        Wiki = 13,
        Audit = 14,
        AuditTopic = 15,
        AuditQuestion = 16
    }
}

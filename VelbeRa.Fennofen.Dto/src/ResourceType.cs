/*
 * Resource kinds, serialized by member name in JSON. Cni, Workspace and TutorialPage are aliases
 * sharing 7, 0 and 4, so reading an alias gives the same value as the member it names; 8 to 17
 * follow as distinct values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace VelbeRa.Fennofen.Dto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResourceType
    {

        WorkspaceCoverPage = 0,
        List = 1,
        Selection = 2,
        Item = 3,
        WorkspaceTutorial = 4,
        Indicator = 5,
        ContentTab = 6,
        CNI = 7,
        Cni = CNI,
        Workspace = WorkspaceCoverPage,
        TutorialPage = WorkspaceTutorial,
        All = 8,
        Instruction = 9,
        ResourceFile = 10,
        ResourceLink = 11,
        Iframe = 12,
        File = 13,
        Meeting = 14,
        ModuleOrGroup = 15,
        Action = 16,
        Concept = 17,

    }
}

/*
 * A navigation menu group exists in two versions: NavigationMenuGroupV1 has a Label and an array
 * of child nodes, and the latest NavigationMenuGroup adds a Workspace. Both classes share the
 * converter key "navigationMenuGroupDTO". NavigationMenuGroupDTOConverter selects the class for
 * each version and copies Label and Children. On upgrade, it builds a Workspace from the group's
 * label.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    [ConverterKey("navigationMenuGroupDTO")]
    [Converter(typeof(NavigationMenuGroupDTOConverter), 1)]
    [DeserializationProxy(typeof(NavigationMenuGroup))]
    public class NavigationMenuGroupV1: BaseDto
    {
        /// <summary>
        /// Gets or sets navigation menu label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Children nodes
        /// </summary>
        public NavigationMenuNode[] Children { get; set; }
    }

    [ConverterKey("navigationMenuGroupDTO")]
    public partial class NavigationMenuGroup: NavigationMenuGroupV1
    {
        /// <summary>
        /// Workspace associated with navigation group
        /// </summary>
        public WorkspaceDTO Workspace { get; set; }
    }
}

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    [ConverterTest(1, "--Version 1", TestScenarios.Deserialization)]
    [ConverterTest(1, "Version 1", TestScenarios.SerializationRoundTrip)]
    [ConverterTest(2, "--Version 2", TestScenarios.SerializationRoundTrip)]
    internal class NavigationMenuGroupDTOConverter : BaseConverter<NavigationMenuGroup, NavigationMenuGroupV1>
    {
        public NavigationMenuGroupDTOConverter()
        { }
            /// <summary>
            /// This constructor forwards the version-to-class map, the latest class and the version
            /// to BaseConverter without change.
            /// </summary>
            public NavigationMenuGroupDTOConverter(
            System.Collections.Generic.Dictionary<int, System.Type> classes,
            System.Type latest, int version) : base(classes, latest, version)
        {
        }

        internal override NavigationMenuGroupV1 GetFromDto(BaseDto dto)
        {
            switch (dto.DtoVersion)
            {
                case 1:
                    // Only DtoVersion 1 gets the V1 view.
                    return BaseDtoExtension.ToType<NavigationMenuGroupV1>(dto);
                default:
                    // Any other DtoVersion is read as the latest NavigationMenuGroup.
                    return BaseDtoExtension.ToType<NavigationMenuGroup>(dto);
            }
        }

        internal override NavigationMenuGroupV1 GetToDto(int version, NavigationMenuGroupV1 fromDto)
        {
            switch (version)
            {
                case 1:
                    return new NavigationMenuGroupV1();
                default:
                    // Any target other than 1 builds a NavigationMenuGroup, the only class that
                    // has a Workspace.
                    return new NavigationMenuGroup();
            }
        }

        internal override void SetCommonProperties(NavigationMenuGroupV1 fromDto, NavigationMenuGroupV1 toDto)
        {
            toDto.Label = fromDto.Label;
            // The array reference is assigned, not copied, so the source and target share the same
            // child node objects.
            toDto.Children = fromDto.Children;
        }

        internal override void SetVersionSpecificProperties(int version, NavigationMenuGroupV1 fromDto, NavigationMenuGroupV1 toDto)
        {
            // A target of 1 skips this block and builds a NavigationMenuGroupV1, which has no
            // Workspace, so a downgrade drops it.
            if (version > 1)
            {
                // For example, a source group labelled Sales gets a new WorkspaceDTO whose Label
                // is Sales, while its other members keep the values WorkspaceDTO starts with.
                var toDtoV2 = BaseDtoExtension.ToType<NavigationMenuGroup>(toDto);
                // Only a version 1 source gets here, and it has no Workspace, so one is built from
                // the group Label.
                toDtoV2.Workspace = new WorkspaceDTO { Label = fromDto.Label };
            }
        }
    }
}

/*
 * Converts user setup DTOs between version 1 (SimpleUserSetupModelV1) and the later
 * SimpleUserSetupModel. The source is typed by its DtoVersion, and an empty target is created for
 * the requested version. The eight shared settings, such as Menu, Culture and CustomMarkers, are
 * assigned straight across. LocaleCode and TimeZoneIanaId are set only for targets past version 1.
 */
using System.Collections.Generic;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    internal class SimpleUserSetupModelConverter : BaseConverter<SimpleUserSetupModel, SimpleUserSetupModelV1>
    {
        public SimpleUserSetupModelConverter()
        {
        }

        public SimpleUserSetupModelConverter(Dictionary<int, System.Type> classes, System.Type latest, int version) : base(
            classes, latest, version)
        {
        }

        internal override SimpleUserSetupModelV1 GetFromDto(BaseDto dto)
        {
            return dto.DtoVersion == 1 ? dto.ToType<SimpleUserSetupModelV1>() : dto.ToType<SimpleUserSetupModel>();
        }

        internal override SimpleUserSetupModelV1 GetToDto(int version, SimpleUserSetupModelV1 fromDto)
        {
            return version == 1 ? new SimpleUserSetupModelV1() : new SimpleUserSetupModel();
        }

        internal override void SetCommonProperties(SimpleUserSetupModelV1 fromDto, SimpleUserSetupModelV1 toDto)
        {
            toDto.HomepageListId = fromDto.HomepageListId;
            toDto.Menu = fromDto.Menu;
            toDto.Culture = fromDto.Culture;
            toDto.AllWorkspacesAreLoaded = fromDto.AllWorkspacesAreLoaded;
            toDto.NumberOfAvailableWorkspaces = fromDto.NumberOfAvailableWorkspaces;
            toDto.InactiveSessionDuration = fromDto.InactiveSessionDuration;
            toDto.CustomMarkers = fromDto.CustomMarkers;
            toDto.HomePageType = fromDto.HomePageType;
        }

        internal override void SetVersionSpecificProperties(int version, SimpleUserSetupModelV1 fromDto,
            SimpleUserSetupModelV1 toDto)
        {
            // A version 1 target has no LocaleCode or TimeZoneIanaId, so nothing more is set.
            if (version <= 1) return;

            // Upgrading a version 1 source gives LocaleCode an empty string but leaves
            // TimeZoneIanaId null, so the two missing values reach the target in different forms.
            toDto.ToType<SimpleUserSetupModel>().LocaleCode =
                fromDto.DtoVersion == 1 ? string.Empty : fromDto.ToType<SimpleUserSetupModel>().LocaleCode;
            toDto.ToType<SimpleUserSetupModel>().TimeZoneIanaId =
                fromDto.DtoVersion == 1 ? null : fromDto.ToType<SimpleUserSetupModel>().TimeZoneIanaId;
        }
    }
}

/*
 * Declares the versioned user, user setup and workspace data shapes. Every version in a family
 * carries the same ConverterKey string. The V1 class also names a converter with the number 1 and
 * a DeserializationProxy of the unsuffixed type. Each later class inherits the one before, and the
 * final unsuffixed class carries DtoVersion with its number. UserSetupModel reaches version 4
 * through V1, V2 and V3. SimpleUserSetupModel is a separate two-step family that repeats the setup
 * fields without the lists and pickers.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    [ConverterKey("userModel")]
    [Converter(typeof(UserModelConverter), 1)]
    [DeserializationProxy(typeof(UserModel))]
    public class UserModelV1 : BaseDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LanguageCode { get; set; }
        public string LocaleCode { get; set; }
    }

    /// <summary>
    /// Version 2 adds the user's time zone.
    /// </summary>
    [ConverterKey("userModel")]
    [DtoVersion(typeof(UserModel), 2)]
    public class UserModel : UserModelV1
    {
        /// <summary>
        /// Held as a string naming an IANA time zone rather than as a TimeZoneInfo.
        /// </summary>
        public string TimeZoneIanaId { get; set; }
    }

    /// <summary>
    /// The user's setup: home page, lists, pickers and menu.
    /// </summary>
    [ConverterKey("userSetupModel")]
    [Converter(typeof(UserSetupModelConverter), 1)]
    [DeserializationProxy(typeof(UserSetupModel))]
    public class UserSetupModelV1 : BaseDto
    {
        public int? HomepageListId { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so code reading a newly created setup can
        /// enumerate them without a null check.
        /// </summary>
        public List<ListDTO> AvailableLists { get; set; } = new List<ListDTO>();
        public List<PickerModel> Pickers { get; set; } = new List<PickerModel>();
        public NavigationMenuModel Menu { get; set; }
        public string Culture { get; set; }
        public bool AllWorkspacesAreLoaded { get; set; }
        public int NumberOfAvailableWorkspaces { get; set; }
    }

    [ConverterKey("userSetupModel")]
    public class UserSetupModelV2 : UserSetupModelV1
    {
        /// <summary>
        /// Starts empty like the V1 lists. This version carries only a ConverterKey, with no
        /// DtoVersion or Converter of its own.
        /// </summary>
        public List<CustomMapMarkerDTO> CustomMarkers { get; set; } = new List<CustomMapMarkerDTO>();
    }

    /// <summary>
    /// Version 3 adds the kind of home page.
    /// </summary>
    [ConverterKey("userSetupModel")]
    public class UserSetupModelV3 : UserSetupModelV2
    {
        /// <summary>
        /// Needed because declaring the HomePageType constructor removes the implicit parameterless
        /// one, and UserSetupModel's implicit constructor calls this one. When it is used,
        /// HomePageType keeps the enum's default value.
        /// </summary>
        public UserSetupModelV3()
        {
        }

        public UserSetupModelV3(HomePageType homePageType)
        {
            HomePageType = homePageType;
        }

        public HomePageType HomePageType { get; set; }
    }

    /// <summary>
    /// Adds no members: version 4 is the V3 shape, reached through V1, V2 and V3 inheriting in
    /// turn.
    /// </summary>
    [ConverterKey("userSetupModel")]
    [DtoVersion(typeof(UserSetupModel), 4)]
    public class UserSetupModel : UserSetupModelV3
    {
    }

    /// <summary>
    /// The setup without lists and pickers.
    /// </summary>
    [ConverterKey("simpleUserSetupModel")]
    [Converter(typeof(SimpleUserSetupModelConverter), 1)]
    [DeserializationProxy(typeof(SimpleUserSetupModel))]
    public class SimpleUserSetupModelV1 : BaseDto
    {
        /// <summary>
        /// These fields repeat those of UserSetupModelV1 instead of inheriting them, so changes to
        /// one family do not carry over to the other.
        /// </summary>
        public int? HomepageListId { get; set; }
        public NavigationMenuModel Menu { get; set; }
        public string Culture { get; set; }
        public bool AllWorkspacesAreLoaded { get; set; }
        public int NumberOfAvailableWorkspaces { get; set; }

        /// <summary>
        /// Minutes of inactivity after which the session ends.
        /// </summary>
        public int InactiveSessionDuration { get; set; }
        /// <summary>
        /// Present from V1 in this family, while UserSetupModel gains CustomMarkers only at V2 and
        /// HomePageType at V3.
        /// </summary>
        public List<CustomMapMarkerDTO> CustomMarkers { get; set; } = new List<CustomMapMarkerDTO>();
        public HomePageType HomePageType { get; set; }
    }

    [ConverterKey("simpleUserSetupModel")]
    [DtoVersion(typeof(SimpleUserSetupModel), 2)]
    public class SimpleUserSetupModel : SimpleUserSetupModelV1
    {
        /// <summary>
        /// Version 2 adds the LocaleCode and TimeZoneIanaId fields that UserModelV1 and UserModel
        /// already carry.
        /// </summary>
        public string LocaleCode { get; set; }
        public string TimeZoneIanaId { get; set; }
    }

    [ConverterKey("workspaceDTO")]
    [Converter(typeof(WorkspaceDTOConverter), 1)]
    [DeserializationProxy(typeof(WorkspaceDTO))]
    public class WorkspaceDTOV1 : BaseDto
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string Code { get; set; }
    }

    [ConverterKey("workspaceDTO")]
    [DtoVersion(typeof(WorkspaceDTO), 2)]
    public class WorkspaceDTO : WorkspaceDTOV1
    {
        /// <summary>
        /// The only field version 2 adds; as a bool it is false on a new instance until set.
        /// </summary>
        public bool IsCoverPageVisible { get; set; }
    }
}

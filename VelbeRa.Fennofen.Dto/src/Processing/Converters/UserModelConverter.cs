/*
 * Three BaseConverter implementations that move user, user setup and workspace DTOs between their
 * class versions. Each maps a source's DtoVersion to the class it is read as, creates the target
 * object for the requested version, copies the fields every version shares, and then fills fields
 * that exist only past version 1, supplying a default when the source predates them. A version
 * number with no case of its own falls to the latest class, both when reading the source and when
 * creating the target.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    internal class UserModelConverter : BaseConverter<UserModel, UserModelV1>
    {

        public UserModelConverter() { }

        public UserModelConverter(Dictionary<int, Type> classes, Type latest, int version) : base(classes, latest, version) { }

        internal override UserModelV1 GetFromDto(BaseDto dto)
        {

            // Only version 1 is read as UserModelV1; 0, 2 or any higher number is read as
            // UserModel.
            if (dto.DtoVersion == 1)
            {
                return dto.ToType<UserModelV1>();
            }
            return dto.ToType<UserModel>();
        }

        internal override UserModelV1 GetToDto(int version, UserModelV1 fromDto)
        {

            if (version == 1)
            {
                return new UserModelV1();
            }
            return new UserModel();
        }

        internal override void SetCommonProperties(UserModelV1 fromDto, UserModelV1 toDto)
        {
            toDto.Id = fromDto.Id;
            toDto.Name = fromDto.Name;
            toDto.LanguageCode = fromDto.LanguageCode;
            toDto.LocaleCode = fromDto.LocaleCode;
        }

        internal override void SetVersionSpecificProperties(int version, UserModelV1 fromDto, UserModelV1 toDto)
        {
            if (version > 1)
            {
                // A version 1 source has no time zone, so the target's TimeZoneIanaId is null.
                toDto.ToType<UserModel>().TimeZoneIanaId = fromDto.DtoVersion == 1 ? null : fromDto.ToType<UserModel>().TimeZoneIanaId;

            }
        }
    }

    /// <summary>
    /// Handles four user setup classes, chosen by exact version number: 1, 2 and 3 get V1, V2 and
    /// V3, and any other number gets the latest class.
    /// </summary>
    internal class UserSetupModelConverter : BaseConverter<UserSetupModel, UserSetupModelV1>
    {

        public UserSetupModelConverter() { }

        public UserSetupModelConverter(Dictionary<int, Type> classes, Type latest, int version) : base(classes, latest, version) { }

        internal override UserSetupModelV1 GetFromDto(BaseDto dto)
        {

            switch (dto.DtoVersion)
            {
                case 1:
                    return dto.ToType<UserSetupModelV1>();
                case 2:
                    return dto.ToType<UserSetupModelV2>();
                case 3:
                    return dto.ToType<UserSetupModelV3>();
                default:
                    return dto.ToType<UserSetupModel>();
            }
        }

        internal override UserSetupModelV1 GetToDto(int version, UserSetupModelV1 fromDto)
        {

            switch (version)
            {
                case 1:
                    return new UserSetupModelV1();
                case 2:
                    return new UserSetupModelV2();
                case 3:
                    // A version 3 target starts with home page MyToDo, 1, and nothing in this
                    // class sets its home page type later.
                    return new UserSetupModelV3(HomePageType.MyToDo);
                default:
                    // The latest target starts with home page type List, 3, and nothing in this
                    // class sets it later.
                    return new UserSetupModel() { HomepageListId = fromDto.HomepageListId, Culture = fromDto.Culture, HomePageType = HomePageType.List };
            }
        }

        internal override void SetCommonProperties(UserSetupModelV1 fromDto, UserSetupModelV1 toDto)
        {
            toDto.HomepageListId = fromDto.HomepageListId;
            toDto.AvailableLists = fromDto.AvailableLists;
            toDto.Pickers = fromDto.Pickers;
            toDto.Menu = fromDto.Menu;
            toDto.Culture = fromDto.Culture;
            toDto.AllWorkspacesAreLoaded = fromDto.AllWorkspacesAreLoaded;
            toDto.NumberOfAvailableWorkspaces = fromDto.NumberOfAvailableWorkspaces;
        }

        internal override void SetVersionSpecificProperties(int version, UserSetupModelV1 fromDto, UserSetupModelV1 toDto)
        {
            if (version > 1)
            {
                // Custom markers exist from version 2 on; a version 1 source gives the target a
                // new empty list rather than null, while later sources hand over their own list.
                toDto.ToType<UserSetupModelV2>().CustomMarkers = fromDto.DtoVersion == 1
                                                                     ? new List<CustomMapMarkerDTO>()
                                                                     : fromDto.ToType<UserSetupModelV2>().CustomMarkers;

            }
        }
    }

    /// <summary>
    /// Moves workspaces between WorkspaceDTOV1 and the latest WorkspaceDTO.
    /// </summary>
    internal class WorkspaceDTOConverter : BaseConverter<WorkspaceDTO, WorkspaceDTOV1>
    {

        public WorkspaceDTOConverter() { }

        public WorkspaceDTOConverter(Dictionary<int, Type> classes, Type latest, int version) : base(classes, latest, version) { }

        internal override WorkspaceDTOV1 GetFromDto(BaseDto dto)
        {

            if (dto.DtoVersion == 1)
            {
                return dto.ToType<WorkspaceDTOV1>();
            }
            return dto.ToType<WorkspaceDTO>();
        }

        internal override WorkspaceDTOV1 GetToDto(int version, WorkspaceDTOV1 fromDto)
        {

            if (version == 1)
            {
                return new WorkspaceDTOV1();
            }
            return new WorkspaceDTO();
        }

        internal override void SetCommonProperties(WorkspaceDTOV1 fromDto, WorkspaceDTOV1 toDto)
        {
            // Label, Id and Code are the fields copied whatever the source and target versions.
            toDto.Label = fromDto.Label;
            toDto.Id = fromDto.Id;
            toDto.Code = fromDto.Code;
        }

        internal override void SetVersionSpecificProperties(int version, WorkspaceDTOV1 fromDto, WorkspaceDTOV1 toDto)
        {
            if (version > 1)
            {
                // Only a version 1 source gets here (a conversion to the source's own version
                // returns it unchanged), and it has no cover page setting, so the page is hidden.
                toDto.ToType<WorkspaceDTO>().IsCoverPageVisible = false;

            }
        }
    }
}

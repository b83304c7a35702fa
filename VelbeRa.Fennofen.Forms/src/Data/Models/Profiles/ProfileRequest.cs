using VelbeRa.Fennofen.Core.Entities;

namespace VelbeRa.Fennofen.Forms.Data.Models.Profiles
{
    public enum ProfileRequestType
    {
        NewProfile,
        ExistingProfile
    }

    /// <summary>Navigation payload of the PIN screens: the profile and whether it is new or existing.</summary>
    public class ProfileRequest
    {
        public ProfileRequest(Profile profile, ProfileRequestType requestType)
        {
            Profile = profile;
            RequestType = requestType;
        }

        public Profile Profile { get; }

        public ProfileRequestType RequestType { get; }
    }
}

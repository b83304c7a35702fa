/*
 * Navigation payload that names the loading operation and carries the profile and QR text that
 * operation uses.
 */
using VelbeRa.Fennofen.Core.Entities;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    public class ProfileLoadingRequest
    {
        public ProfileLoadingRequestType RequestType { get; set; }

        public Profile Profile { get; set; }
        
        public string QrString { get; set; }
    }
}

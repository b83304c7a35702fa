/*
 * Defines two list entries that are not saved profiles: a custom login and a barcode scan. Each
 * derives from Profile so it can sit in a Profile collection, and each sets a localized label, an
 * icon text and its own automation id.
 */
using LocalizationResources;
using VelbeRa.Fennofen.Core.Entities;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList.CustomProfiles
{
    /// <summary>
    /// When one of these is selected, ProfilesListViewModel branches on its concrete subtype, not
    /// on these display fields.
    /// </summary>
    public class CustomActionProfile : Profile
    {
        public string LabelMessage { get; set; }
        public string IconText { get; set; }
    }

    public class CustomLogin : CustomActionProfile
    {
        public CustomLogin()
        {
            LabelMessage = AppResources.CustomLogin;
            IconText = "\uF043";
        }
        
        public override string AutomationId => "AutomationId_ProfileMGMT_ProfileCard_CustomLogin";
    }
    
    public class ScanABarcode : CustomActionProfile
    {
        public ScanABarcode()
        {
            LabelMessage = AppResources.ScanBarcode;
            IconText = "\uF092";
        }
        public override string AutomationId => "AutomationId_ProfileMGMT_ProfileCard_ScanABarcode";
    }
}

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    /// <summary>What the profile loading page does with its request.</summary>
    public enum ProfileLoadingRequestType
    {
        LoadProfile,
        VerifyNewQrProfile,
        VerifyExistingQrProfile,
        // A scanned QR code: a new profile (the popup's name for it) or a known one signing in again.
        RegisterNewUser = VerifyNewQrProfile,
        LoginAsSuppliedUser = VerifyExistingQrProfile
    }
}

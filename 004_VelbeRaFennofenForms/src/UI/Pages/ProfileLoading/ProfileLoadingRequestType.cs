namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    /// <summary>What the profile loading page does with its request.</summary>
    public enum ProfileLoadingRequestType
    {
        LoadProfile,
        VerifyNewQrProfile,
        VerifyExistingQrProfile,
        RegisterNewUser,
        LoginAsSuppliedUser
    }
}

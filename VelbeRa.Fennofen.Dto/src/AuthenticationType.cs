namespace VelbeRa.Fennofen.Dto
{

    public enum AuthenticationType
    {
        /// <summary>
        /// Values start at 1, so default(AuthenticationType), which is 0, is not a named member.
        /// </summary>
        Forms = 1,
        Saml = 2,

        /// <summary>
        /// The login form shown in the app, the same as Forms.
        /// </summary>
        Web = Forms

    }
}

/*
 * Carries the proxy login popup's outcome back to whoever opened it.
 */
namespace VelbeRa.Fennofen.Forms.UI.Popups.Proxy
{
    public class ProxyAuthenticationResult
    {
        public bool IsCredentialsAdded { get; set; }
    }
}

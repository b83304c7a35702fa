/*
 * Carries the cookies and the name given at creation as read-only event data; only the constructor
 * sets them.
 */
using System.Net;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class SamlAuthEventArgs : System.EventArgs
    {
        public Cookie[] Cookies { get; private set; }
        public string AuthName { get; private set; }
        public SamlAuthEventArgs(Cookie[] cookies, string authName)
        {
            Cookies = cookies;
            AuthName = authName;
        }
    }
}

/*
 * Carries an action name and an untyped payload for a web view.
 */
using Newtonsoft.Json.Linq;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class WebViewMessage
    {
        public string Action { get; set; }
        public object Data { get; set; }
    }
}

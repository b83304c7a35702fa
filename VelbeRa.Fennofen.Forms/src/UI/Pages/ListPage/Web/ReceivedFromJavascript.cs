/*
 * Pairs an action string with an untyped data object, which readers must cast before use.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Web
{
    public class ReceivedFromJavascript
    {
        public string Action { get; set; }

        public object Data { get; set; }
    }
}

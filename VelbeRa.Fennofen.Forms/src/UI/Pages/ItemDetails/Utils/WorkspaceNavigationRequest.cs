/*
 * Identifies a workspace by id and a smart list by a string id.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class WorkspaceNavigationRequest
    {
        public string SmartListId  { get; set; }
        public int WorkspaceId { get; set; }
    }
}

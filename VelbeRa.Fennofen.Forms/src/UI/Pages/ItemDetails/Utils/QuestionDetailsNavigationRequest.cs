/*
 * Carries the question view model to open and whether to refresh it from remote.
 */
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class QuestionDetailsNavigationRequest
    {
        public AuditQuestionViewModel Question { get; set; }
        public bool RefreshFromRemote { get; set; }
    }
}

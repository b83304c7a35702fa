/*
 * Popup view model showing one audit question in full. InitializeAsync reads a
 * QuestionDetailsNavigationRequest, keeps its question and builds a ChildCollectionViewModel for
 * it. It then raises change notifications for every exposed property and afterwards refreshes the
 * children, passing on the request's RefreshFromRemote flag. Every displayed value comes from
 * Question, so nothing shows until initialization finds a question.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    /// <summary>
    /// An audit question opened in full: its text, all its answers and the child records made
    /// for it, per child list (with "create" where the list allows it).
    /// </summary>
    public class QuestionDetailsPopUpViewModel : BasePopupViewModel
    {
        private readonly IItemService _itemService;
        private readonly IListService _listService;

        public QuestionDetailsPopUpViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            ErrorCatcher errorCatcher, IItemService itemService, IListService listService)
            : base(navigationService, dialogService, analytics, errorCatcher, itemService, listService: listService)
        {
            _itemService = itemService;
            _listService = listService;
        }

        public AuditQuestionViewModel Question { get; private set; }
        public ChildCollectionViewModel Children { get; private set; }
        public string QuestionText => Question?.QuestionText;
        public string Title => Question?.QuestionText;
        public string AutomationId => Question?.AutomationId;
        /// <summary>
        /// With no question, each read returns a new empty collection rather than a shared one.
        /// </summary>
        public ObservableCollection<IProperty> OtherAnswers => Question?.OtherAnswers ?? new ObservableCollection<IProperty>();

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await base.InitializeAsync(parameters);
            var request = parameters.GetData<QuestionDetailsNavigationRequest>();
            // A missing request or question leaves the popup empty, after the base initialization
            // has already run.
            if (request?.Question == null)
                return;

            Question = request.Question;
            Children = new ChildCollectionViewModel(_itemService, _listService, Question, ErrorCatcher, DialogService);
            // Notifications are raised before the refresh, so the view binds to the new Children
            // before it is filled. The getter-only values derived from Question change only
            // through this call.
            RaiseAllPropertyChanged();
            await ErrorCatcher.WrapAsync(() => Children.Refresh(request.RefreshFromRemote));
        }

        private void RaiseAllPropertyChanged()
        {
            // This list must name every property derived from Question; any property left out
            // never notifies the view.
            foreach (var name in new[] { nameof(Question), nameof(Children), nameof(QuestionText), nameof(Title), nameof(AutomationId), nameof(OtherAnswers) })
                RaisePropertyChanged(name);
        }
    }
}

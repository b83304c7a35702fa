/*
 * Holds the child-list cards for one audit question and rebuilds them on Refresh. Refresh looks up
 * the question's list and turns its create-child info into the set of lists that allow creating.
 * It then fetches the question item's child lists through the item service and merges the two, so
 * each creatable list appears, with or without fetched items, followed by any other fetched lists.
 * The result replaces the collection's contents as QuestionChildListViewModel entries, whose
 * ContainerHeight values CollectionHeight adds up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    public class ChildCollectionViewModel : ObservableCollection<QuestionChildListViewModel>
    {
        #region Fields

        private readonly IItemService _itemService;
        private readonly IListService _listService;
        private readonly ErrorCatcher _errorCatcher;
        private readonly IDialogService _dialogService;

        #endregion

        #region Properties

        public AuditQuestionViewModel Question { get; set; }
        public int CollectionHeight => this.Sum(p => p.ContainerHeight);

        #endregion

        #region Constructor
        /// <summary>
        /// Sets only the services and question; the error catcher and dialog service stay null and
        /// are handed on as null to every card Refresh builds.
        /// </summary>
        public ChildCollectionViewModel(IItemService itemService, IListService listService, AuditQuestionViewModel question)
        {
            _itemService = itemService;
            _listService = listService;
            Question = question;
        }

        public ChildCollectionViewModel(IItemService itemService, IListService listService, AuditQuestionViewModel question, ErrorCatcher errorCatcher, IDialogService dialogService)
            : this(itemService, listService, question)
        {
            _errorCatcher = errorCatcher;
            _dialogService = dialogService;
        }
        #endregion


        /// <summary>
        /// Does nothing when Question is null. The old cards stay until both service calls finish,
        /// then the collection is cleared and refilled in one pass; fromRemote is only forwarded to
        /// GetQuestionChildLists.
        /// </summary>
        public async Task Refresh(bool fromRemote)
        {
            if (Question != null)
            {
                //perform transformation from table id to server id
                var list = await _listService.GetListByServerListId(Question.QuestionListId);
                
                var questionChildrenListDataWithCreateOption = new List<QuestionChildrenData>();
                foreach (var createChildItemModel in ((ListDTOV1)list)?.CreateChildItemInfo ?? Enumerable.Empty<CreateChildItemModel>())
                {
                    questionChildrenListDataWithCreateOption.Add(new QuestionChildrenData
                    {
                        ListId = createChildItemModel.ListId,
                        ListName = createChildItemModel.ListName
                    });
                }
                
                // When no stored item has the question's id, a bare Item with only that ServerId
                // (0 if the id is null) is passed, so child lists can still be requested.
                var item = await _itemService.GetByServerId(Question?.IdFormatted,true)
                    ?? new Item { ServerId = Question?.IdFormatted ?? 0 };
                var childs = await _itemService.GetQuestionChildLists(item, questionChildrenListDataWithCreateOption.ToSafeList(), fromRemote);
                var childList = childs.ToList();

                var queryList = new List<QuestionChildList>();
                // Creatable lists come first, in create-info order; a fetched list with the same
                // ListId is reused with its Title replaced by the workspace-prefixed name,
                // otherwise an empty placeholder with CanCreate set stands in.
                foreach (var listData in questionChildrenListDataWithCreateOption.ToSafeList())
                {
                    var existing = childList.FirstOrDefault(l => l.ListId == listData.ListId);
                    if (existing != null)
                    {
                        existing.Title = ((ListDTOV1)list).WorkspaceName + ": " + listData.ListName;
                        queryList.Add(existing);
                    }
                    else
                    {
                        queryList.Add(new QuestionChildList
                        {
                            ListId = listData.ListId,
                            Title = ((ListDTOV1)list).WorkspaceName + ": " + listData.ListName,
                            CanCreate = true,
                            Items = new List<QuestionChildItem>()
                        });
                    }
                }

                // Fetched lists whose ListId is not among the creatable ones follow, keeping their
                // own titles.
                var items = childList.Where(c => questionChildrenListDataWithCreateOption.ToSafeList().All(l => l.ListId != c.ListId)).ToList();
                queryList.AddRange(items);

                ClearItems();
                // All returns true for an empty Answers set, so a question with no answers counts
                // as read-only and none of its cards allow creating.
                var questionIsReadOnly = Question.Answers.All(x => x.ReadOnly);
                queryList
                    .Select(x => new QuestionChildListViewModel(x, !questionIsReadOnly, _errorCatcher, _dialogService))
                    .ForEach(Add);
            }
        }
    }
}

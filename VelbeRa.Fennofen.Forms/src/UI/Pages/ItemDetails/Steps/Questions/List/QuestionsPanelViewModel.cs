/*
 * Builds and maintains the tree of audit topics and questions shown for one item, and writes
 * answer edits back through the update service. InitializeAsync stores the item and its audit id
 * and subscribes to job-completion notifications, which are observed on the dispatcher. Refresh
 * may first pull an updated item from the server, then calls LoadQuestionsOnUpdate to rebuild the
 * tree. Each rebuild unhooks and disposes the old answer properties, builds a new root from the
 * audit model, waits for queued picker prefetches, and hooks every answer's ValueChanged to
 * SaveQuestion. Attachment notifications are matched against a lazily flattened question list,
 * which each rebuild resets.
 */
using LocalizationResources;
using MoreLinq;
using Prism.AppModel;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List
{
    public class QuestionsPanelViewModel : VelbeRa.Controls.Mvvm.BaseViewModel, IStepAccessor, VelbeRa.Controls.Mvvm.IInitializeModel, IPageLifecycleAware, IRefreshable
    {
        readonly Fennofen.Core.Services.ItemService.IItemService _itemService;
        readonly Forms.Services.PropertyChangedListener.IPropertyChangedListener _propertyChangedListener;
        readonly Fennofen.Core.Services.UpdateService.IUpdateService _updateService;
        readonly IEventAggregator _eventAggregator;
        readonly Fennofen.Core.Analytics.IAnalytics _analytics;
        readonly Forms.Services.DialogService.IDialogService _dialogService;
        readonly Fennofen.Core.Synchronization.JobManager.IJobManager _jobManager;
        readonly Fennofen.Core.Reactive.IFennofenScheduler _scheduler;
        readonly Fennofen.Core.Services.PickerService.IPickerService _pickerService;
        readonly Fennofen.Core.Services.NetworkStateService.INetworkStateService _networkStateService;
        readonly INavigationService _navigationService;
        readonly Forms.UI.Commands.ErrorCatcher _errorCatcher;

        /// <summary>
        /// Holds the job-notification subscription made in InitializeAsync until Destroy disposes
        /// it.
        /// </summary>
        readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Cache of the question view models under RootNode, in tree order. Null means it must be
        /// rebuilt; it is filled on the first attachment notification and cleared at the end of
        /// every rebuild.
        /// </summary>
        List<AuditQuestionViewModel> _allQuestions;
        /// <summary>
        /// Zero when the item or its audit is null.
        /// </summary>
        int _auditId;
        /// <summary>
        /// Set when a status notification for this item causes a rebuild, so the next attachment
        /// notification flattens the tree again instead of using the cached list.
        /// </summary>
        bool _itemStatusChanged;
        private Item Item { get; set; }

        public ICommand RefreshCommand { get; }

        TreeViewNode _rootNode;

        public TreeViewNode RootNode
        {
            get { return _rootNode; }
            set { SetProperty(ref _rootNode, value); }
        }

        AuditQuestionViewModel _currentQuest;

        public AuditQuestionViewModel CurrentQuest
        {
            get { return _currentQuest; }
            set { SetProperty(ref _currentQuest, value); }
        }

        bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        StepItemViewModel _step;
        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }

        public QuestionsPanelViewModel(Fennofen.Core.Services.ItemService.IItemService itemService, IPropertyChangedListener propertyChangedListener,
            Fennofen.Core.Analytics.IAnalytics analytics
            , IUpdateService updateService, IEventAggregator eventAggregator, IDialogService dialogService,
            Fennofen.Core.Synchronization.JobManager.IJobManager jobManager, IFennofenScheduler scheduler,
            IPickerService pickerService, Forms.UI.Commands.ErrorCatcher errorCatcher, INavigationService navigationService,
            INetworkStateService networkStateService)
        {
            _itemService = itemService;
            _propertyChangedListener = propertyChangedListener;
            _analytics = analytics;
            _updateService = updateService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _jobManager = jobManager;
            _scheduler = scheduler;
            _pickerService = pickerService;
            _errorCatcher = errorCatcher;
            _navigationService = navigationService;
            _networkStateService = networkStateService;
            // Pull-to-refresh goes through RefreshInternal, which decides whether the server is
            // contacted.
            RefreshCommand = new ErrorCommandAsync(RefreshInternal);
        }

        public async Task InitializeAsync(object parameter)
        {
            // A null parameter leaves Item null and _auditId 0. A parameter of another type makes
            // the cast throw.
            Item = (Item)parameter;
            _auditId = Item?.Audit?.Id ?? 0;

            (await _jobManager.JobCompletedNotifications.SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(OnJobNotificationReceived, _errorCatcher))
                .DisposeWith(_disposables);

            // Clears any refresh indicator once the subscription is in place.
            IsRefreshing = false;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops the indicator when the page is left. A refresh already running still completes
            // and resets the flag itself.
            IsRefreshing = false;
        }

        /// <summary>
        /// When there is no connection or the server can't be reached, the tree is rebuilt from
        /// local data only.
        /// </summary>
        private Task RefreshInternal()
        {
            var isConnectedToServer = _networkStateService.IsNetworkConnectedAndServerReachable();
            return Refresh(fetchFromServer: isConnectedToServer);
        }

        /// <summary>
        /// The body runs inside the error catcher, and the second delegate resets IsRefreshing.
        /// When fetchFromServer is false, newItem is ignored and only the tree is rebuilt.
        /// </summary>
        public Task Refresh(bool fetchFromServer, Item newItem = null)
        {
            return _errorCatcher.WrapAsync(async () =>
            {
                IsRefreshing = true;
                if (fetchFromServer)
                {
                    // Item must already be set by InitializeAsync, because its Id is read here.
                    var isLocked = await _itemService.IsItemLocked(Item.Id);
                    if (isLocked)
                    {
                        // A locked item is not fetched. The user is alerted and the tree is
                        // rebuilt from local data, and the early return keeps the final load from
                        // running a second time.
                        await _dialogService.ShowAlertAsync(AppResources.ItemStillSyncing);
                        await LoadQuestionsOnUpdate();
                        return;
                    }

                    // A caller-supplied newItem skips the server call. The result goes to the
                    // property-changed listener and is not assigned to Item.
                    Item updatedItem = newItem ?? await _itemService.GetUpdatedItem(Item);
                    _propertyChangedListener.Notify(updatedItem);
                }

                await LoadQuestionsOnUpdate();
            }, () =>
            {
                IsRefreshing = false;
            });
        }

        /// <summary>
        /// Runs on the dispatcher, so it rebuilds the tree and edits answers on the UI thread.
        /// Notification types not matched below are ignored.
        /// </summary>
        private async Task OnJobNotificationReceived(IJobNotification jobNotification)
        {
            switch (jobNotification)
            {
                case ItemStatusJobNotification statusJobNotification:
                    // Only a status change for this item triggers a rebuild. Notifications for
                    // other items leave the tree untouched.
                    if (statusJobNotification?.Item?.Id == Item.Id)
                    {
                        _itemStatusChanged = true;
                        await LoadQuestionsOnUpdate();
                    }

                    break;

                case SaveAttachmentNotification saveAttachmentNotification:
                    SaveAttachmentNotificationReceived(saveAttachmentNotification);
                    break;
            }
        }

        /// <summary>
        /// Finds the first question whose IdFormatted equals the notification's ItemServerId, then
        /// the answer with the matching PropertyId, and adds the notification's ServerId to that
        /// answer's selected values. If no question or answer matches, nothing changes.
        /// </summary>
        void SaveAttachmentNotificationReceived(SaveAttachmentNotification notification)
        {
            // RootNode must exist here, because the flattening walks its Children.
            if (_allQuestions == null || _itemStatusChanged)
            {
                _allQuestions = GetFlattenedListOfQuestions(RootNode);
                _itemStatusChanged = false;
            }
            var question = _allQuestions.FirstOrDefault(q => q.IdFormatted == notification.ItemServerId);
            if (question == null)
            {
                return;
            }
            var answer = question.Answers.FirstOrDefault(a => a.PropertyId == notification.PropertyId);
            answer?.SelectedValueIds.Add(notification.ServerId);
        }

        /// <summary>
        /// Walks the tree depth-first. A child holding a question is added and not descended into;
        /// any other child is recursed. For example, root → [Q1, Topic A → [Q2, Topic B → [Q3]]]
        /// yields [Q1, Q2, Q3].
        /// </summary>
        List<AuditQuestionViewModel> GetFlattenedListOfQuestions(TreeViewNode node)
        {
            var questionList = new List<AuditQuestionViewModel>();
            foreach (var childNode in node.Children)
            {
                if (childNode.Data is AuditQuestionViewModel questionViewModel)
                {
                    questionList.Add(questionViewModel);
                }
                else
                {
                    var questions = GetFlattenedListOfQuestions(childNode);
                    questionList.AddRange(questions);
                }
            }

            return questionList;
        }

        /// <summary>
        /// This is the ValueChanged handler attached in LoadQuestionsOnUpdate, so sender is the
        /// edited answer property. It passes the audit id, the property and whether it is an
        /// attachment property to the update service, with errors routed through the error catcher.
        /// </summary>
        private void SaveQuestion(object sender, EventArgs args)
        {
            var property = (IProperty)sender;
            _errorCatcher.Wrap(() =>
            {
                _updateService.UpdateAuditQuestion(_auditId, property, property is AttachmentsProperty);
            });
        }

        /// <summary>
        /// Runs the action only on leaves; a topic with children is never passed to it, while a
        /// childless topic is passed with its topic model, and an empty root with null Data.
        /// </summary>
        private void ExecuteActionOnChildNode(List<TreeViewNode> treeViewNodes, Action<TreeViewNode> action)
        {
            foreach (var node in treeViewNodes)
            {
                if (node.Children.Count > 0)
                {
                    ExecuteActionOnChildNode(node.Children, action);
                }
                else
                {
                    action(node);
                }
            }
        }

        /// <summary>
        /// Mirrors the audit's topic hierarchy. A topic with at least one question or subtopic
        /// becomes a child node that holds the topic model and is titled with ScreenLabel. Its
        /// questions are added first, then its subtopics recursively. A topic with neither is
        /// skipped. The method awaits only its own recursion.
        /// </summary>
        private async Task AddTopicsAndQuestions(TreeViewNode currentNode, List<VelbeRa.Fennofen.Dto.TopicModel> topicModels)
        {
            foreach (var topicModel in topicModels)
            {
                if (topicModel.Questions.Count != 0 || topicModel.Topics.Count != 0)
                {
                    var topicNode = currentNode.CreateChildNode(topicModel);
                    topicNode.Title = topicModel.ScreenLabel;

                    foreach (var question in topicModel.Questions)
                    {
                        // Only queues picker fetches. They are awaited in LoadQuestionsOnUpdate
                        // after the whole tree is built.
                        AddAnswersPickerDataForOfflineMode(question.AnswerFields);

                        // Instantiate the answer types first
                        var answers = new ObservableCollection<IProperty>(question.AnswerFields.Select(p => ItemFieldFactory.GetItemField(p.ToItemProperty(), _navigationService, _eventAggregator, _auditId)));
                        // The answers are not yet wired to SaveQuestion; that happens after the
                        // tree is complete.
                        var questionViewModel = AuditQuestionViewModel.CreateQuestionViewModel(Item, _auditId, question.Id, question.Question, answers, question.Labels, question.ListId);
                        topicNode.CreateChildNode(questionViewModel);
                    }

                    await AddTopicsAndQuestions(topicNode, topicModel.Topics);
                }
            }
        }

        /// <summary>
        /// Starts a picker-model fetch for every answer field that has a PickerId and is not
        /// read-only, and adds the task to pickerModelRetrieveTasks without awaiting it.
        /// </summary>
        private void AddAnswersPickerDataForOfflineMode(List<VelbeRa.Fennofen.Dto.ItemPropertyDTO> questionModelAnswerFields)
        {
            foreach (var answerField in questionModelAnswerFields)
            {
                if (!string.IsNullOrEmpty(answerField.PickerId) && !answerField.IsReadOnly)
                {
                    pickerModelRetrieveTasks.Add(_pickerService.GetPickerModelAsync(answerField.PickerId, answerField.ItemId));
                }
            }

        }
        /// <summary>
        /// Pending picker fetches, filled while topics are added and awaited together in
        /// LoadQuestionsOnUpdate.
        /// </summary>
        List<Task<VelbeRa.Fennofen.Dto.PickerModel>> pickerModelRetrieveTasks = new List<Task<VelbeRa.Fennofen.Dto.PickerModel>>();
        /// <summary>
        /// Order matters here. Old answers are unhooked and disposed before RootNode is replaced,
        /// so they stop calling SaveQuestion. New answers are hooked only after the tree is built
        /// and pickers are saved, so setting up values during creation never reaches the update
        /// service.
        /// </summary>
        private async Task LoadQuestionsOnUpdate()
        {
            if (RootNode != null)
            {
                // ExecuteActionOnChildNode takes a list, so the root is wrapped in one.
                var rootNodes = new List<TreeViewNode>() { RootNode };
                ExecuteActionOnChildNode(rootNodes, node =>
                {
                    // Empty topic leaves carry no data or a topic model; only question leaves are
                    // handled.
                    if (!(node.Data is AuditQuestionViewModel questionViewModel))
                    {
                        return;
                    }

                    foreach (var answer in questionViewModel.Answers)
                    {
                        // The handler is removed before disposal, so a disposed property can't
                        // trigger a save.
                        answer.ValueChanged -= SaveQuestion;
                        answer.Dispose();
                    }
                });
            }

            var auditModel = await _itemService.GetAudit(_auditId);
            // The new root has null Data and starts expanded, so Refresh descends into its
            // children.
            RootNode = new TreeViewNode();
            RootNode.IsExpanded = true;

            // Root-level questions become direct children of the root before any topic, so they
            // are listed first. Their answer fields queue no picker prefetch, unlike questions
            // inside topics.
            if (auditModel.Root.Questions.Count > 0)
            {
                foreach (var entry in auditModel.Root.Questions)
                {
                    var answers = new ObservableCollection<IProperty>(entry.AnswerFields.Select(p => ItemFieldFactory.GetItemField(p.ToItemProperty(), _navigationService, _eventAggregator, _auditId)));
                    var question = AuditQuestionViewModel.CreateQuestionViewModel(Item, _auditId, entry.Id, entry.Question, answers, entry.Labels, entry.ListId);

                    RootNode.CreateChildNode(question);
                }
            }

            await AddTopicsAndQuestions(RootNode, auditModel.Root.Topics);
            // Task.WhenAll rethrows a fetch failure here, so the rest of the rebuild does not run
            // in that case.
            var tasks = await Task.WhenAll(pickerModelRetrieveTasks);
            var models = tasks.ToList();
            // Every retrieved model is allowed to fetch from the server before all are saved at
            // once. The save is skipped when none were queued.
            models.ForEach(x => x.FetchFromServerIfPossible = true);
            if (models.Any()) { await _pickerService.SavePickersAsync(models); }
            // Fills the root's FlatList, which the TreeView uses as its items source.
            RootNode.Refresh();

            var rootNodeList = new List<TreeViewNode>() { RootNode };
            ExecuteActionOnChildNode(rootNodeList, node =>
            {
                if (!(node.Data is AuditQuestionViewModel questionViewModel))
                {
                    return;
                }

                foreach (var answer in questionViewModel.Answers)
                {
                    answer.ValueChanged += SaveQuestion;
                }
            });

            // Invalidates the flattened cache, which still refers to the discarded tree.
            _allQuestions = null;

            // Raised again even though the setter already fired when the empty root was assigned,
            // so bindings re-read the now-populated tree.
            RaisePropertyChanged(nameof(RootNode));
        }

        public override void Destroy()
        {
            base.Destroy();
            // Ends the job-notification subscription.
            _disposables?.Dispose();
        }
    }
}

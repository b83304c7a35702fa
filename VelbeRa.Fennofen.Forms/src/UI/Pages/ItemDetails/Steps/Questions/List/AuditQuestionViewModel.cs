/*
 * Represents one audit question card in the questions list: its ID, text, answers and a tag line
 * summarising them. CreateQuestionViewModel picks a subclass from the type of the first answer and
 * then fills in the card's data. The first answer becomes the preview answer, and its value
 * changes re-raise the placeholder properties; the remaining answers feed the labels and the tag
 * line. Tapping the card publishes navigation to the question details popup, and
 * OnCloseDetailsPopUp rebuilds the labels afterwards. The subclasses differ only in whether the
 * placeholder can show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List
{
    /// <summary>
    /// Item and AuditId are set at construction, while Id, QuestionText, Answers, Labels and
    /// QuestionListId are filled in afterwards by CreateQuestionViewModel.
    /// </summary>
    public class AuditQuestionViewModel : BaseViewModel, IStepAccessor
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// Holds the first answer; this card stays subscribed to its ValueChanged event until it is
        /// replaced.
        /// </summary>
        private IProperty _previewAnswer;
        private ObservableCollection<IProperty> _answers;
        private StepItemViewModel _step;

        private IReadOnlyList<string> _labels;
        private string _tagsLabel;
        /// <summary>
        /// Set outside this class. On UWP it makes the next ShowDetailPopup call consume the tap
        /// instead of opening the popup.
        /// </summary>
        private bool _isFieldClicked;

        public Item Item { get; set; }

        public AuditQuestionViewModel(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId)
        {
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            AuditId = auditId;
            Item = item;

            // The command's bool argument becomes ShowDetailPopup's fromRemote flag.
            ShowMoreCommand = new SingleClickCommand<bool>(ShowDetailPopup);
        }

        public int AuditId { get; set; }

        /// <summary>
        /// Takes the part of Id before the first underscore and converts it with
        /// StringExtensions.ToInt. For example, "12_3" gives the string "12". A null Id throws.
        /// </summary>
        public int IdFormatted => StringExtensions.ToInt(Id.Split('_').First());

        public string Id { get; set; }

        public string QuestionText     { get; set; }
        public int    QuestionListId   { get; set; }

        public string AutomationIdTagLabel => "AutomationId_QuestionCardMetaData_" + this.QuestionText;
        public string AutomationIdQuestionTextLabel => "AutomationId_QuestionTextLabel_" + this.QuestionText;

        public ObservableCollection<IProperty> Answers
        {
            get => _answers;
            set
            {
                // The preview is updated before the collection. An empty collection leaves the
                // preview null, and a null value throws in FirstOrDefault.
                PreviewAnswer = value.FirstOrDefault();
                SetProperty(ref _answers, value);
            }
        }

        public IProperty PreviewAnswer
        {
            get => _previewAnswer;
            set
            {
                // Unsubscribe from the old preview first, so a replaced answer no longer triggers
                // notifications on this card.
                if (_previewAnswer != null)
                {
                    PreviewAnswer.ValueChanged -= PreviewAnswer_ValueChanged;
                }

                SetProperty(ref _previewAnswer, value);

                if (_previewAnswer != null)
                {
                    _previewAnswer.ValueChanged += PreviewAnswer_ValueChanged;
                }

                // These three properties are computed from PreviewAnswer, so they are raised on
                // every set, even when SetProperty saw no change.
                RaisePropertyChanged(nameof(PlaceholderText));
                RaisePropertyChanged(nameof(AutomationPlaceholderId));
                RaisePropertyChanged(nameof(IsShowPlaceholder));
            }
        }

        /// <summary>
        /// Re-raises the placeholder properties on each value change so bindings re-read the
        /// preview answer's state.
        /// </summary>
        private void PreviewAnswer_ValueChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(PlaceholderText));
            RaisePropertyChanged(nameof(AutomationPlaceholderId));
            RaisePropertyChanged(nameof(IsShowPlaceholder));

        }

        /// <summary>
        /// A new collection is built on every read, holding all answers after the first; changes
        /// made to it do not reach Answers.
        /// </summary>
        public ObservableCollection<IProperty> OtherAnswers => new ObservableCollection<IProperty>(Answers.Skip(1));

        /// <summary>
        /// Answers whose ViewModel is null count as 0. For example, attachment answers with 2, null
        /// and 3 give 5.
        /// </summary>
        public int NumberOfAttachments => Answers.OfType<AttachmentsProperty>().Sum(p => p.ViewModel?.NumberOfAttachments ?? 0);

        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }

        public IReadOnlyList<string> Labels
        {
            get => _labels;
            set
            {
                // Setting Labels rebuilds TagsLabel at once; Labels itself raises no change
                // notification.
                _labels = value;
                SetTagsLabel();
            }
        }

        public string TagsLabel
        {
            get => _tagsLabel;
            set => SetProperty(ref _tagsLabel, value);
        }

        public bool IsFieldClicked
        {
            get => _isFieldClicked;
            set => SetProperty(ref _isFieldClicked, value);
        }

        public DateTime? LastTimeVisisted { get; set; }

        public ICommand ShowMoreCommand { get; set; }

        public string AutomationId => $"AutomationId_QuestionCard_{QuestionText}";

        private void ShowDetailPopup(bool fromRemote = true)
        {
            // On UWP, a tap flagged through IsFieldClicked is consumed here: the flag is cleared
            // and no popup opens. On other platforms the flag is left untouched.
            if (IsFieldClicked && Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                IsFieldClicked = false;
                return;
            }
            
            // Records the visit time, then publishes a navigation request carrying this question
            // and the refresh flag.
            LastTimeVisisted = DateTime.Now;
            _eventAggregator.NavigateTo<QuestionDetailsPopUpViewModel>(new QuestionDetailsNavigationRequest() { Question = this, RefreshFromRemote = fromRemote});
        }

        /// <summary>
        /// The subclass is chosen from the runtime type of the front answer. Any unmatched type,
        /// including null from an empty list, gives UnknownAuditQuestion.
        /// </summary>
        public static object CreateQuestionViewModel(Item item, int auditId, string id, string questionText, ObservableCollection<IProperty> answers, IReadOnlyList<string> labels, int listId)
        {
            var first = answers.FirstOrDefault();
            // When the first answer is an attachments property, the first answer that is neither a
            // signature nor a title moves to the front. This changes the caller's collection in
            // place. If that answer is the attachments property itself, the order stays the same.
            if (first is AttachmentsProperty)
            {
                first = answers.FirstOrDefault(x => x.DtoType != ItemFieldTypeDTO.SIGNATURE && x.DtoType != ItemFieldTypeDTO.TITLE);
                answers.Remove(first);
                answers.Insert(0, first);
            }
            
            AuditQuestionViewModel auditQuestionViewModel;
            
            // The static factory has no injected services, so both are resolved from the app
            // container.
            var eventAggregator = AppContainer.Container.Resolve<IEventAggregator>();
            var analytics       = AppContainer.Container.Resolve<IAnalytics>();

            switch (first)
            {
                case CheckBoxProperty _: auditQuestionViewModel = new CheckBoxAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case DateProperty _: auditQuestionViewModel = new DateAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case NumberProperty _: auditQuestionViewModel = new NumberAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case SingleSelectProperty _: auditQuestionViewModel = new SingleSelectAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case MultiSelectProperty _: auditQuestionViewModel = new MultiSelectAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case TextProperty _: auditQuestionViewModel = new TextAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case TimeProperty _: auditQuestionViewModel = new TimeAuditQuestion(eventAggregator, analytics, item, auditId); break;
                case ToggleButtonProperty _: auditQuestionViewModel = new ToggleButtonAuditQuestion(eventAggregator, analytics, item, auditId); break;
                default: auditQuestionViewModel = new UnknownAuditQuestion(eventAggregator, analytics, item, auditId); break;
            }
            
            auditQuestionViewModel.Id = id;
            auditQuestionViewModel.QuestionText = questionText;
            auditQuestionViewModel.Answers = answers;
            // Labels come from every answer after the front one, with title and signature answers
            // dropped.
            auditQuestionViewModel.Labels = auditQuestionViewModel.CreateLabelsOnInit(answers.Skip(1).ToList());
            auditQuestionViewModel.QuestionListId = listId;

            return auditQuestionViewModel;
        }

        private void SetTagsLabel()
        {
            var tags = Labels?.Take(4)
                ?.Where(p => !string.IsNullOrEmpty(p))
                ?.Select(p => p.Replace("\n", string.Empty));

            // tags is null only when Labels is null. TagsLabel then shows just the attachment
            // count, or keeps its previous value when there are no attachments.
            if (tags != null)
            {
                TagsLabel = string.Join(" • ", tags);

                if (NumberOfAttachments > 0)
                {
                    TagsLabel = $"\uF065: {NumberOfAttachments} • " + TagsLabel;
                }
            }
            else if (NumberOfAttachments > 0)
            {
                TagsLabel = $"\uF065: {NumberOfAttachments}";
            }
        }

        private List<string> CreateLabelsOnInit(List<IProperty> answers)
        {
            // Each label is "Label: DisplayValue" with any ☐ characters removed; a null
            // DisplayValue gives just "Label: ".
            return answers
                .Where(p => p.DtoType != ItemFieldTypeDTO.TITLE && p.DtoType != ItemFieldTypeDTO.SIGNATURE)
                .Select(p => p.Label + ": " + p.DisplayValue?.Replace("☐", string.Empty)).ToList();
        }

        public void OnCloseDetailsPopUp()
        {
            // Rebuilds from the current answers after the first, so values edited in the popup
            // show up in the tag line.
            Labels = CreateLabelsOnInit(OtherAnswers.ToList());
            SetTagsLabel();

            RaisePropertyChanged(nameof(OnCloseDetailsPopUp));
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            RaisePropertyChanged(nameof(OnNavigatedTo));
        }

        public string AutomationPlaceholderId => $"AutomationId_EditableField_{PreviewAnswer?.Label}";

        /// <summary>
        /// Shows only for a preview answer that is editable, has no value and is not selected. It
        /// is false when there is no preview answer.
        /// </summary>
        public virtual bool IsShowPlaceholder => PreviewAnswer is { } answer && !answer.ReadOnly && !answer.IsHasValue && !answer.IsSelected;

        /// <summary>
        /// Fills the localized template with the preview answer's label in lower case.
        /// </summary>
        public string PlaceholderText => string.Format(LocalizationResources.AppResources.FillInLabel, PreviewAnswer?.Label.ToLowerInvariant());
    }

    /// <summary>
    /// Keeps the base placeholder rule.
    /// </summary>
    public class CheckBoxAuditQuestion : AuditQuestionViewModel
    {
        public CheckBoxAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
    }

    /// <summary>
    /// Never shows the placeholder, whatever the preview answer's state.
    /// </summary>
    public class DateAuditQuestion : AuditQuestionViewModel
    {
        public DateAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
        
        public override bool IsShowPlaceholder => false;
    }

    /// <summary>
    /// Never shows the placeholder.
    /// </summary>
    public class NumberAuditQuestion : AuditQuestionViewModel
    {
        public NumberAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
        
        public override bool IsShowPlaceholder => false;
    }

    public class SingleSelectAuditQuestion : AuditQuestionViewModel
    {
        public SingleSelectAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
    }

    public class MultiSelectAuditQuestion : AuditQuestionViewModel
    {
        public MultiSelectAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
    }

    /// <summary>
    /// Never shows the placeholder.
    /// </summary>
    public class TextAuditQuestion : AuditQuestionViewModel
    {
        public TextAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
        
        public override bool IsShowPlaceholder => false;
    }

    /// <summary>
    /// Never shows the placeholder.
    /// </summary>
    public class TimeAuditQuestion : AuditQuestionViewModel
    {
        public TimeAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
        
        public override bool IsShowPlaceholder => false;
    }

    public class ToggleButtonAuditQuestion : AuditQuestionViewModel
    {
        public ToggleButtonAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
    }

    /// <summary>
    /// Chosen for any first answer that matches none of the other cases, including null.
    /// </summary>
    public class UnknownAuditQuestion : AuditQuestionViewModel
    {
        public UnknownAuditQuestion(IEventAggregator eventAggregator, IAnalytics analytics, Item item, int auditId) : base(eventAggregator, analytics, item, auditId)
        {
        }
    }

    /// <summary>
    /// Adds no members to BaseViewModel.
    /// </summary>
    public class EmptyQuestion : BaseViewModel
    {
        public EmptyQuestion()
        {
        }
    }
}

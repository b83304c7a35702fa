using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Commands;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Common;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl
{
    public partial class StepProgressControlView : ContentView
    {
        #region Private fields

        /// <summary>
        /// StepProgressControl
        /// </summary>
        private StepProgressControlViewModel _stepProgressVM;

        /// <summary>
        /// UI indicating the progress of the item against
        /// it's configuration
        /// </summary>
        private StepIndicatorView _stepIndicatorView = new StepIndicatorView();

        /// <summary>
        /// UI displaying info about the item and possible relations
        /// </summary>
        private InfoView _infoView = new InfoView();

        #endregion

        #region Constructor

        public StepProgressControlView()
        {
            InitializeComponent();
#if DEBUG
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
#endif

            ReferenceCounter.Add(this);
        }

        #endregion

        #region Private methods

        private void StepProgressView_OnChangeCurrentStep(object sender, StepItemViewModel e)
        {
            (BindingContext as StepProgressControlViewModel).ChangeStepClicked.OnNext(e);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _stepProgressVM = BindingContext as StepProgressControlViewModel;
            InitViews();

            if (BindingContext != null)
                ReferenceCounter.Add(BindingContext);
        }

        /// <summary>
        /// Initialize all the views related to the tabs
        /// </summary>
        private void InitViews()
        {
            _stepIndicatorView.SetBinding(StepIndicatorView.CurrentStepProperty, "CurrentStep");
            
            var stepIndicatorTab = new TabItem
            {
                HeaderText = AppResources.Progress,
                Content = _stepIndicatorView
            };

            var infoTab = new TabItem
            {
                HeaderText = AppResources.Info,
                Content = _infoView
            };

            if (_stepProgressVM != null)
                _stepProgressVM.CurrentTab = stepIndicatorTab;

            var tabItems = new ObservableCollection<TabItem>
            {
                stepIndicatorTab,
                infoTab
            };

            TabView.ItemSource = tabItems;
        }

        #endregion
    }

    /// <summary>
    /// ViewModel for the StepProgressControl
    /// </summary>
    public class StepProgressControlViewModel : FennofenViewModel
    {
        #region Private fields

        /// <summary>
        /// <see cref="IItemService"/>
        /// </summary>
        private readonly IItemService _itemService;

        /// <summary>
        /// <see cref="Steps"/>
        /// </summary>
        private ObservableCollection<StepItemViewModel> _steps;

        /// <summary>
        /// <see cref="CurrentStep"/>
        /// </summary>
        private StepItemViewModel _currentStep;

        /// <summary>
        /// <see cref="InfoFields"/>
        /// </summary>
        private ObservableCollection<IProperty> _infoFields;

        /// <summary>
        /// <see cref="Title"/>
        /// </summary>
        private string _title;

        /// <summary>
        /// <see cref="CurrentTab"/>
        /// </summary>
        private TabItem _currentTab;

        public bool _isRefreshingInfoFields;

        #endregion

        #region Public properties

        /// <summary>
        /// <see cref="Steps"/>
        /// </summary>
        public ObservableCollection<StepItemViewModel> Steps
        {
            get => _steps;
            set => SetProperty(ref _steps, value);
        }

        /// <summary>
        /// <see cref="CurrentStep"/>
        /// </summary>
        public StepItemViewModel CurrentStep
        {
            get => _currentStep;
            set
            {
                Title = value.Title;
                SetProperty(ref _currentStep, value);
            }
        }
        
        /// <summary>
        /// <see cref="InfoFields"/>
        /// </summary>
        public ObservableCollection<IProperty> InfoFields
        {
            get => _infoFields;
            set => SetProperty(ref _infoFields, value);
        }

        /// <summary>
        /// <see cref="Title"/>
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// <see cref="CurrentTab"/>
        /// </summary>
        public TabItem CurrentTab
        {
            get => _currentTab;
            set => SetProperty(ref _currentTab, value);
        }

        /// <summary>
        /// <see cref="_isRefreshingInfoFields"/>
        /// </summary>
        public bool IsRefreshingInfoFields
        {
            get => _isRefreshingInfoFields;
            set => SetPropertyOnUiThread(ref _isRefreshingInfoFields, value);
        }

        #endregion

        #region Events

        /// <summary>
        /// Event to notify that another
        /// step needs to be shown
        /// </summary>
        public Subject<StepItemViewModel> ChangeStepClicked { get; set; }

        #endregion
        
        #region Commands

        public ICommand StepTapCommand { get; set; }
        
        public ICommand RefreshInfoFieldsCommand { get; private set; }

        #endregion

        #region Constructor

        public StepProgressControlViewModel(IItemService itemService, ErrorCatcher errorCatcher,
            IDialogService dialogService) :
            base(errorCatcher, dialogService)
        {
            _itemService = itemService;
            ChangeStepClicked = new Subject<StepItemViewModel>();

            StepTapCommand = new SingleClickCommand<StepItemViewModel>(ChangeStep);
            RefreshInfoFieldsCommand = new ErrorCommandAsync(RefreshInfoFieldsInternal);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// <see cref="StepTapCommand"/>
        /// </summary>
        /// <param name="e"></param>
        private void ChangeStep(StepItemViewModel e)
        {
            ChangeStepClicked?.OnNext(e);
        }

        /// <summary>
        /// <see cref="RefreshInfoFieldsCommand"/>
        /// </summary>
        /// <returns></returns>
        private async Task RefreshInfoFieldsInternal()
        {
            IsRefreshingInfoFields = true;

            try
            {
                if (CurrentStep?.Item != null && !CurrentStep.Item.IsNew)
                {
                    var item = await _itemService.GetByServerId(CurrentStep.Item.ServerId, true);
                    SetInfoFields(item);
                }
            }
            finally
            {
                IsRefreshingInfoFields = false;
            }
        }

        /// <summary>
        /// Populate the info fields
        /// </summary>
        /// <param name="item"></param>
        public void SetInfoFields(Item item)
        {
            InfoFields = item?.Properties.Where(IsInfoProperty).Select(ToInfoProperty).ToObservableCollection();
        }

        /// <summary>
        /// Init the property object and change some of the values
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private IProperty ToInfoProperty(ItemProperty property)
        {
            var infoField = Services.FieldFactory.ItemFieldFactory.GetItemField(property, NavigationService, EventAggregator);
            infoField.ReadOnly = true;

            if (Constants.DateTimeProps.Contains(infoField.PropertyId))
            {
                if (infoField is Data.Models.Properties.DateProperty dateProperty)
                    dateProperty.DateFormat = "dd/MM/yyyy HH:mm";
            }

            return infoField;
        }

        /// <summary>
        /// Checks if a property needs to be shown in the info area
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private static bool IsInfoProperty(ItemProperty property)
        {
            return property.Value != null && !property.IsHidden
                                          && Constants.InfoPropertiesHasSet.Contains(property.PropertyId.ToLower());
        }

        #endregion
    }
}

/*
 * Builds the questions step of the item details flow. The Create factory constructs the step, and
 * Init then stores the item and builds a QuestionsPanelViewModel, resolving the update service,
 * scheduler and picker service from the container. The step accepts a refresh only for question
 * details popup data. On Destroy it tears down the panel view model before the base step.
 */
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions
{
    public class AuditStepViewModel : StepItemViewModel
    {
        /// <summary>
        /// Kept to resolve the panel's extra services in Init, after the base constructor has run.
        /// </summary>
        private readonly IContainerProvider _containerProvider;
        /// <summary>
        /// Passed straight through to the panel view model; the step itself never reads it.
        /// </summary>
        private readonly IPropertyChangedListener _propertyChangedListener;

        public override string Title => LocalizationResources.AppResources.Questions;
        public override string NextButtonCaption => LocalizationResources.AppResources.Next;
        /// <summary>
        /// The view is the questions list panel, whose view model Init creates.
        /// </summary>
        public override Type ViewType => typeof(Pages.ItemDetails.Steps.Questions.List.QuestionsPanel);

        public AuditStepViewModel(
            IItemService itemService,
            IAnalytics analytics,
            IContainerProvider containerProvider,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IPropertyChangedListener propertyChangedListener,
            IJobManager jobManager,
            ErrorCatcher errorCatcher,
            INavigationService navigationService,
            INetworkStateService networkStateService)
            : base(
                itemService,
                analytics,
                jobManager,
                navigationService,
                dialogService,
                errorCatcher,
                eventAggregator,
                networkStateService: networkStateService)
        {
            _containerProvider = containerProvider;
            _propertyChangedListener = propertyChangedListener;
        }

        /// <summary>
        /// Use this factory rather than the constructor, which leaves Item, Parameter and ViewModel
        /// unset. Init must have run before Destroy, which casts ViewModel to
        /// QuestionsPanelViewModel.
        /// </summary>
        public static AuditStepViewModel Create(
            IItemService itemService,
            IAnalytics analytics,
            IContainerProvider containerProvider,
            IJobManager jobManager,
            Item item,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IPropertyChangedListener propertyChangedListener,
            ErrorCatcher errorCatcher,
            INavigationService navigationService,
            INetworkStateService networkStateService)
        {
            var viewModel = new AuditStepViewModel(itemService, analytics, containerProvider, eventAggregator, dialogService, propertyChangedListener, jobManager, errorCatcher, navigationService, networkStateService);
            viewModel.Init(item);

            return viewModel;
        }

        /// <summary>
        /// The item is stored both as the step's Item and as its Parameter. The panel gets the
        /// base's services plus three resolved from the container.
        /// </summary>
        private void Init(Item item)
        {
            Item      = item;
            Parameter = item;
            ViewModel = new QuestionsPanelViewModel(
                ItemService,
                _propertyChangedListener,
                Analytics,
                _containerProvider.Resolve<IUpdateService>(),
                EventAggregator,
                DialogService,
                JobManager,
                _containerProvider.Resolve<IFennofenScheduler>(),
                _containerProvider.Resolve<IPickerService>(),
                ErrorCatcher,
                NavigationService,
                NetworkStateService);
        }

        /// <summary>
        /// True when the item's Audit is set; a null item throws here.
        /// </summary>
        public static bool HasAuditStep(Item item)
        {
            return item.Audit != null;
        }

        /// <summary>
        /// Only question details popup data is accepted and forceReload is ignored, so any other
        /// data, including null, returns false.
        /// </summary>
        public override bool CanRefresh(object data, bool forceReload = false)
        {
            return data is QuestionDetailsPopUpViewModel;
        }

        /// <summary>
        /// The panel is destroyed first, then the base step.
        /// </summary>
        public override void Destroy()
        {
            ((QuestionsPanelViewModel) ViewModel).Destroy();
            base.Destroy();
        }
    }
}

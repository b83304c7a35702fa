/*
 * Fills the Prism container for the Forms layer. RegisterTypes first switches on popup-aware
 * navigation and lets the core project add its own registrations. It then adds app-wide singleton
 * services, transient view models and helpers, and two existing objects. Last come the
 * page-to-view-model pairs that navigation by name depends on. Singletons keep one shared
 * instance, and any state it holds, for the life of the container; types added with plain Register
 * give a fresh instance on every resolve.
 */
using Prism;
using Prism.Ioc;
using Prism.Plugin.Popups;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.MapService.MapServiceRemote;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Forms.MobileApi.FormsControllers;
using VelbeRa.Fennofen.Forms.Services.AppLinkActions.Resolver;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Builders;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ContextMenu;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Maps;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ItemPickers;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2.ValuePickers;
using VelbeRa.Fennofen.Forms.UI.CustomControls.RtfWebView;
using VelbeRa.Fennofen.Forms.UI.Pages.AppLinks;
using VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile;
using VelbeRa.Fennofen.Forms.UI.Pages.DebugPage;
using VelbeRa.Fennofen.Forms.UI.Pages.ImageAnnotation;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.HeaderPopup;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepWiseControl;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.ListHeaderPopup;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.MapViews;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement;
using VelbeRa.Fennofen.Forms.UI.Pages.Welcome;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials.SortView;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch;
using VelbeRa.Fennofen.Forms.UI.Popups.Proxy;
using VelbeRa.Fennofen.Forms.UI.Popups.RequiredFieldsPopup;
using VelbeRa.Fennofen.Forms.UI.Popups.SignaturePopup;
using VelbeRa.Fennofen.Forms.UI.TestPages;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;
using VelbeRa.Fennofen.Forms.Utils;
using VelbeRa.Fennofen.Forms.Validation;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms
{
    /// <summary>
    /// Prism calls RegisterTypes on the platform initializer it is given; the method is virtual, so
    /// a derived initializer can override it and call the base to keep these registrations while
    /// adding its own.
    /// </summary>
    public class AppSetup : IPlatformInitializer
    {
        public virtual void RegisterTypes(IContainerRegistry builder)
        {
            // Replaces Prism's navigation service with the popup plugin's one, so the popups
            // registered further down can be opened through the same navigate-by-name calls as
            // full pages.
            builder.RegisterPopupNavigationService();

            // Core registrations go in before every Forms-layer registration below.
            CoreInitializer.Register(builder);

            // Singletons: the container builds each on first request and hands that same instance
            // to every later consumer.
            builder.RegisterSingleton<IDialogService, Services.DialogService.DialogService>();
            builder.RegisterSingleton<IPropertyChangedListener, PropertyChangedListener>();
            builder.RegisterSingleton<IItemValidator, ItemValidator>();
            builder.RegisterSingleton<IItemFieldFactory, ItemFieldFactoryService>();
            // Registered by its concrete type with no interface, so consumers must ask for
            // ErrorCatcher itself.
            builder.RegisterSingleton<ErrorCatcher>();
            builder.RegisterSingleton<IAppLinkActionResolver, AppLinkActionResolver>();
            builder.RegisterSingleton<IPopUpSelectionBuilder, PopUpSelectionBuilder>();
            // The map service and its remote counterpart are separate singletons, each resolved
            // through its own interface.
            builder.RegisterSingleton<IMapService, MapService>();
            builder.RegisterSingleton<IMapServiceRemote, MapServiceRemote>();
            builder.RegisterSingleton<IMessagingService, MessagingService>();
            builder.RegisterSingleton<IUserActivityService, UserActivityService>();
            
            RegisterViewModels(builder);
            
            // Plain Register makes these transient, so each resolve creates a new instance rather
            // than sharing one.
            builder.Register<IViewResolver, ViewResolver>();
            // AppInitializer is registered by concrete type and is transient, so every resolve
            // runs its constructor again.
            builder.Register<AppInitializer>();
            // Hands out the process-wide MessagingCenter through an interface, so everything
            // injected with IMessagingCenter sends and subscribes on the same hub.
            builder.RegisterInstance(typeof(IMessagingCenter), MessagingCenter.Instance);
            // Puts the running application's own container into itself, so classes can take
            // IContainerProvider and resolve types at run time. This reads
            // PrismApplicationBase.Current, so the Prism application must already be current when
            // RegisterTypes runs.
            builder.RegisterInstance(typeof(IContainerProvider), Prism.PrismApplicationBase.Current.Container);
            builder.Register<INavigationController, FormsNavigationController>();
            builder.Register<INavigationHandler, NavigationHandler>();

            // Page registrations come last, after every service added above.
            RegisterPagesForNavigation(builder);
        }

        /// <summary>
        /// Pairs each page or popup type with the view model that navigation creates for it.
        /// </summary>
        private static void RegisterPagesForNavigation(IContainerRegistry builder)
        {
            // NavigationPage goes through Prism's plain RegisterForNavigation under its type name
            // with no view model, so navigation paths can wrap other pages in it.
            builder.RegisterForNavigation<NavigationPage>();
            builder.RegisterPageForNavigation<AlertMessagePage, AlertMessageViewModel>();
            builder.RegisterPageForNavigation<WelcomePage, WelcomePageViewModel>();
            builder.RegisterPageForNavigation<ListPage, ListPageViewModel>();
            builder.RegisterPageForNavigation<ItemDetailsPage, ItemDetailsPageViewModel>();
            builder.RegisterPageForNavigation<FieldListUiTestPage, FieldListUiTestPageViewModel>();
            builder.RegisterPageForNavigation<DebugPage, DebugPageViewModel>();
            builder.RegisterPageForNavigation<QuestionDetailsPopUp, QuestionDetailsPopUpViewModel>();
            builder.RegisterPageForNavigation<AttachmentPopUp, AttachmentPopUpViewModel>();
            builder.RegisterPageForNavigation<FileAttachmentPopUp, FileAttachmentPopUpViewModel>();
            builder.RegisterPageForNavigation<PinPopupView, PinPopupViewViewModel>();
            builder.RegisterPageForNavigation<MapPopupView, MapViewModel>();
            builder.RegisterPageForNavigation<CreateItemPopup, CreateItemPopupViewModel>();
            builder.RegisterPageForNavigation<CreateChildItemPopup, CreateChildItemPopupViewModel>();
            builder.RegisterPageForNavigation<ProfilesListPage, ProfilesListViewModel>();
            builder.RegisterPageForNavigation<ProfileLoadingPage, ProfileLoadingViewModel>();
            builder.RegisterPageForNavigation<AppLinksPage, AppLinksViewModel>();
            builder.RegisterPageForNavigation<SignaturePopUp, SignaturePopUpViewModel>();
            builder.RegisterPageForNavigation<ParametersPopUp, ParametersPopupViewModel>();
            builder.RegisterPageForNavigation<SimplePickerPopup, SimplePickerPopupViewModel>();
            builder.RegisterPageForNavigation<SingleSelectValuePickerPopup, SingleSelectValuePickerPopupViewModel>();
            builder.RegisterPageForNavigation<SingleSelectItemPickerPopup, SingleSelectItemPickerPopupViewModel>();
            builder.RegisterPageForNavigation<MultiSelectValuePickerPopup, MultiSelectValuePickerPopupViewModel>();
            builder.RegisterPageForNavigation<MultiSelectItemPickerPopup, MultiSelectItemPickerPopupViewModel>();
            builder.RegisterPageForNavigation<ActivityCenterPopup, ActivityCenterPopupViewModel>();
            builder.RegisterPageForNavigation<HeaderPopup, HeaderPopupViewModel>();
            builder.RegisterPageForNavigation<ListHeaderPopup, ListHeaderPopupViewModel>();
            builder.RegisterPageForNavigation<CollectionSettingsPopup, CollectionSettingsPopupViewModel>();
            builder.RegisterPageForNavigation<MemoryTest1, MemoryTest1ViewModel>();
            builder.RegisterPageForNavigation<MemoryTest2, MemoryTest2ViewModel>();
            builder.RegisterPageForNavigation<PinValidationPopup, PinValidationViewModel>();
            builder.RegisterPageForNavigation<CreateNewProfilePopup, CreateNewProfileViewModel>();
            builder.RegisterPageForNavigation<ProfileUrlValidationPopup, ProfileUrlValidationViewModel>();
            builder.RegisterPageForNavigation<ManualProfileAuthenticationPopup, ManualProfileAuthenticationViewModel>();
            builder.RegisterPageForNavigation<PinSetupPopup, PinSetupViewModel>();
            builder.RegisterPageForNavigation<ItemRelationPopup, ItemRelationViewModel>();
            builder.RegisterPageForNavigation<InlineChildPopup, InlineChildListViewModel>();
            builder.RegisterPageForNavigation<RtfWebPopupView, RtfWebViewModel>();
            builder.RegisterPageForNavigation<WorkspaceCoverPage, WorkspaceCoverPageViewModel>();
            builder.RegisterPageForNavigation<RequiredFieldsPopup, RequiredFieldsPopupViewModel>();
            builder.RegisterPageForNavigation<GlobalSearchPopup, GlobalSearchPopupViewModel>();
            builder.RegisterPageForNavigation<ProxyAuthenticationPopup, ProxyAuthenticationViewModel>();
            builder.RegisterPageForNavigation<ContextMenuPopup, ContextMenuPopupViewModel>();
            builder.RegisterPageForNavigation<ImageAnnotationPage, ImageAnnotationPageViewModel>();
        }
        /// <summary>
        /// Registers view models on their own so they can be resolved by type. Each is transient,
        /// so every resolve yields a fresh instance with no state carried over. Three of them,
        /// CreateChildItemPopupViewModel, ProfilesListViewModel and FieldListUiTestPageViewModel,
        /// are also paired with pages in RegisterPagesForNavigation.
        /// </summary>
        private static void RegisterViewModels(IContainerRegistry builder)
        {
            builder.Register<LogoViewModel>();
            builder.Register<GeneralTabPanelViewModel>();
            builder.Register<CustomTabPanelViewModel>();
            builder.Register<QuestionsPanelViewModel>();
            builder.Register<AuditQuestionViewModel>();
            builder.Register<ChildListViewModel>();
            builder.Register<StepWiseControlViewModel>();
            builder.Register<FeedPanelViewModel>();
            builder.Register<CreateChildItemPopupViewModel>();
            builder.Register<NavigationListsViewModel>();
            builder.Register<AdvancedFilterViewModel>();
            builder.Register<SortViewModel>();
            builder.Register<ProfilesListViewModel>();
            builder.Register<NavigationMenuSmartListItemViewModel>();
            builder.Register<NavigationMenuListItemViewModel>();
            builder.Register<FieldListUiTestPageViewModel>();
        }
    }
}

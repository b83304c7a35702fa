/*
 * Base view model that runs page navigation through the injected navigation service and ties page
 * subscriptions to the page lifecycle. Navigation helpers call the service directly when already
 * on the main thread of a known platform, and otherwise go through Device.InvokeOnMainThreadAsync;
 * several are timed with an analytics metric. OnAppearing starts a fresh disposable group and
 * subscribes to NavigateToEvent, OnDisappearing disposes that group and unsubscribes, and Destroy
 * cancels the shared token and disposes both groups. The popup helpers navigate to a popup view
 * model and then await the result of the newest matching popup on the popup stack, and
 * ExecuteStateTransition chains them to gather script parameters and required fields before
 * sending a status field update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Popups.Messaging;
using VelbeRa.Fennofen.Forms.UI.Popups.RequiredFieldsPopup;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ItemPickers;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2.ValuePickers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Profile = VelbeRa.Fennofen.Core.Entities.Profile;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// Subclasses reach the shared services through protected fields, and any service left out of
    /// the constructor stays null.
    /// </summary>
    public class NavigationViewModel : AlertViewModel
    {
        /// <summary>
        /// Holds the NavigateToEvent subscription. It is set by InitializeNavigateToListToken and
        /// cleared by UnsubscribeFromNavigateToEvent, so null means not subscribed.
        /// </summary>
        private SubscriptionToken _navigateToListToken;
        /// <summary>
        /// Backing field for Disposables. It is created lazily and is not tied to appearing or
        /// disappearing.
        /// </summary>
        private CompositeDisposable _disposables;
        private readonly INavigationService _navigationService;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// These services default to null in the constructor. ExecuteStateTransition uses
        /// ItemService, NetworkStateService, FeatureChecker, ListService and UpdateService, so
        /// callers of that method need them supplied.
        /// </summary>
        protected readonly IItemService ItemService;
        protected readonly IEventAggregator EventAggregator;
        protected readonly INetworkStateService NetworkStateService;

        protected readonly IFeatureChecker FeatureChecker;
        protected readonly IListService ListService;
        private SubscriptionToken _refreshToken;
        /// <summary>
        /// Recreated by every OnAppearing and set to null by OnDisappearing, so between a
        /// disappearance and the next appearance OnAppearingDisposables returns null.
        /// </summary>
        private CompositeDisposable _onAppearingDisposables = new CompositeDisposable();

        protected CompositeDisposable OnAppearingDisposables
        {
            get { return _onAppearingDisposables; }
        }

        /// <summary>
        /// Created once per instance and cancelled by Destroy. It is never replaced, so after
        /// Destroy it stays cancelled.
        /// </summary>
        protected CancellationTokenSource DestroyCancellationToken { get; }
        /// <summary>
        /// When the platform is Unknown this is false, and Application.Current is not touched.
        /// </summary>
        protected bool IsCurrentPageIsListPage =>
            DeviceInfo.Platform != DevicePlatform.Unknown &&
            Application.Current.MainPage?.Navigation.NavigationStack.LastOrDefault() is ListPage;

        protected CompositeDisposable Disposables
        {
            get
            {
                // When the group is missing or already disposed, a new one is created. Items added
                // after Destroy therefore go into a live group, instead of into a disposed
                // CompositeDisposable, which would dispose them at once.
                if (_disposables == null || _disposables.IsDisposed) return _disposables = new CompositeDisposable();
                return _disposables;
            }
        }

        protected IUpdateService UpdateService { get; set; }

        public IAnalytics Analytics 
        {
            get { return _analytics; }
        }

        public INavigationService NavigationService
        {
            get { return _navigationService; }
        }

        /// <summary>
        /// Only the navigation service, analytics, error catcher and dialog service are required.
        /// The other dependencies are optional and default to null.
        /// </summary>
        public NavigationViewModel(INavigationService navigationService, IAnalytics analytics, ErrorCatcher errorCatcher, IDialogService dialogService,
                                   IEventAggregator eventAggregator = null, IFeatureChecker featureChecker = null, IItemService itemService = null,
                                   IListService listService = null, INetworkStateService networkStateService = null, IUpdateService updateService = null) : base(dialogService, errorCatcher)
        {
            this.EventAggregator = eventAggregator;
            this._navigationService = navigationService;
            this._analytics = analytics;
            this.ItemService = itemService;
            this.UpdateService = updateService;
            this.NetworkStateService = networkStateService;
            this.FeatureChecker = featureChecker;
            this.ListService = listService;

            DestroyCancellationToken = new CancellationTokenSource();
        }

        /// <summary>
        /// When refreshBack is true, BackState.Refresh goes under the key "BackState" to the page
        /// being returned to. Otherwise the parameters are empty.
        /// </summary>
        public virtual async Task<INavigationResult> NavigateBack(bool refreshBack = false)
        {
            using (_analytics.GetTimeMetric(nameof(NavigateBack)))
            {
                var navParams = new NavigationParameters();
                if (refreshBack)
                {
                    navParams.Add("BackState", BackState.Refresh);
                }

                // Any open MessagePopupPage is closed before the back navigation starts.
                await CloseAlertPopup();

                // The service is called directly only on the main thread of a known platform.
                // Background threads, and an Unknown platform, go through
                // Device.InvokeOnMainThreadAsync.
                if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
                {
                    var result = await _navigationService.GoBackAsync(navParams);
                    return result;
                }

                return await Device.InvokeOnMainThreadAsync(() => _navigationService.GoBackAsync(navParams));
            }
        }

        /// <summary>
        /// Same flow as the other overload, but the data goes under the key "Data" and no time
        /// metric is recorded.
        /// </summary>
        public async Task<INavigationResult> NavigateBack(object data)
        {
            var navParams = new NavigationParameters();
            navParams.Add("Data", data);

            await CloseAlertPopup();

            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                var result = await _navigationService.GoBackAsync(navParams);
                return result;
            }

            return await Device.InvokeOnMainThreadAsync(() => _navigationService.GoBackAsync(navParams));
        }

        /// <summary>
        /// Only when a MessagePopupPage is on the popup stack is the messaging service resolved
        /// from the container and asked to close the alert.
        /// </summary>
        private async Task CloseAlertPopup()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any(p => p is MessagePopupPage))
            {
                await AppContainer.Container.Resolve<Forms.Services.MessagingService.IMessagingService>().CloseAlert();
            }
        }

        /// <summary>
        /// The metric is named after the target view model type. putOnTopOfTheNavigationStack is
        /// passed through to the service unchanged.
        /// </summary>
        public async Task<INavigationResult> NavigateTo(Type viewModelType, object parameters, 
                                                        bool putOnTopOfTheNavigationStack = false)
        {
            using (_analytics.GetTimeMetric($"NavigateTo<{viewModelType.Name}>"))
            {
                if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
                {
                    return await _navigationService.NavigateTo(viewModelType, parameters, putOnTopOfTheNavigationStack);
                }

                return await Device.InvokeOnMainThreadAsync(() => 
                                  _navigationService.NavigateTo(viewModelType, parameters, putOnTopOfTheNavigationStack));
            }
        }

        public async Task<INavigationResult> NavigateTo<T>(bool putOnTopOfTheNavigationStack = false)
        {
            using (_analytics.GetTimeMetric($"NavigateTo<{typeof(T).Name}>"))
            {
                if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
                {
                    return await _navigationService.NavigateTo<T>(putOnTopOfTheNavigationStack);
                }

                return await Device.InvokeOnMainThreadAsync(() => 
                                  _navigationService.NavigateTo<T>(putOnTopOfTheNavigationStack));
            }
        }

        public async Task<INavigationResult> NavigateTo<T>(object parameters, bool putOnTopOfTheNavigationStack = false)
        {
            using (_analytics.GetTimeMetric($"NavigateTo<{typeof(T).Name}>"))
            {
                if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
                {
                    return await _navigationService.NavigateTo<T>(parameters, putOnTopOfTheNavigationStack);
                }

                return await Device.InvokeOnMainThreadAsync(() => 
                                  _navigationService.NavigateTo<T>(parameters, putOnTopOfTheNavigationStack));
            }
        }

        /// <summary>
        /// After navigating, this takes the newest BasePopup&lt;TResult&gt; on the popup stack and
        /// awaits its result. It returns null when no such popup exists, for example when TModel
        /// opens a page or a popup with a different result type.
        /// </summary>
        public async Task<TResult> NavigateToAndGetResult<TModel, TResult>(object parameters = null) where TResult : class
        {
            await NavigateTo<TModel>(parameters);
            var page = PopupNavigation.Instance.PopupStack.OfType<BasePopup<TResult>>().LastOrDefault();
            if (page != null)
            {
                return await page.GetResult();
            }

            return null;
        }

        /// <summary>
        /// Same as NavigateToAndGetResult, but it looks for a BaseDialogPopup&lt;TResult&gt;.
        /// </summary>
        private async Task<TResult> NavigateToDialogAndGetResult<TModel, TResult>(object parameters) where TResult : class
        {
            await NavigateTo<TModel>(parameters);
            var page = PopupNavigation.Instance.PopupStack.OfType<BaseDialogPopup<TResult>>().LastOrDefault();
            if (page != null)
            {
                return await page.GetResult();
            }

            return null;
        }

        /// <summary>
        /// Each appearance gets a new group, so subscriptions from SubscribeForTokenExpiration last
        /// only until the next OnDisappearing.
        /// </summary>
        public override void OnAppearing()
        {
            _onAppearingDisposables = new CompositeDisposable();

            base.OnAppearing();
            ReferenceCounter.Report(true);

            //Subscriptions for events (Unsubscription OnDisappearing)
            if (EventAggregator != null)
            {
                SubscribeToNavigateToEvent();
            }
        }

        /// <summary>
        /// The appearance group is disposed first. Without an event aggregator the method returns
        /// at that point, before the click resets and base.OnDisappearing run.
        /// </summary>
        public override void OnDisappearing()
        {
            if (_onAppearingDisposables != null && !_onAppearingDisposables.IsDisposed)
            {
                _onAppearingDisposables.Dispose();
                _onAppearingDisposables = null;
            }

            if (EventAggregator == null)
            {
                return;
            }

            UnsubscribeFromNavigateToEvent();

            // The last-click state of both single-click command types is reset when the page is
            // left.
            SingleClickCommand.ResetLastClick();
            SingleClickCommandAsync.ResetLastClick();
            base.OnDisappearing();
        }

        /// <summary>
        /// Any existing subscription is removed first, so repeated appearances keep exactly one
        /// NavigateToEvent handler.
        /// </summary>
        protected virtual void SubscribeToNavigateToEvent()
        {
            if (_navigateToListToken != null)
            {
                UnsubscribeFromNavigateToEvent();
            }
            InitializeNavigateToListToken();
        }

        protected void InitializeNavigateToListToken()
        {
            _navigateToListToken = EventAggregator.GetEvent<NavigateToEvent>().Subscribe(OnNavigateTo);
        }

        /// <summary>
        /// The activity name is built from the type name's split parts, minus the last two, joined
        /// by spaces. A name with fewer than two parts gives a negative Take count, which yields an
        /// empty name. The activity is disposed when the method ends, so it also spans
        /// base.OnNavigatedTo.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            var attributes = OpenTelemetryUtils.GetLogProperties(
                string.Join(" ", GetType().Name.SplitCamelCase().Take(GetType().Name.SplitCamelCase().Length - 2)),
                nameof(OnNavigatedTo));
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default,
                attributes, default, default, "Navigated to page/popup.");

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Handler for NavigateToEvent. data.ClearStack fills the putOnTopOfTheNavigationStack
        /// argument, and ReferenceCounter is reported to only after the navigation finishes.
        /// </summary>
        protected async void OnNavigateTo(NavigationData data)
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                await _navigationService.NavigateTo(data.ViewModel, data.Parameters, data.ClearStack);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(() => _navigationService.NavigateTo(data.ViewModel, data.Parameters, data.ClearStack));
            }
            ReferenceCounter.Report(false);
        }

        /// <summary>
        /// Always sends BackState.Refresh to the root page.
        /// </summary>
        protected Task NavigateBackToRootAsync()
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                return _navigationService.GoBackToRootAsync(new NavigationParameters { { "BackState", BackState.Refresh } });
            }
            else
            {
                return Device.InvokeOnMainThreadAsync(() => _navigationService.GoBackToRootAsync(new NavigationParameters { { "BackState", BackState.Refresh } }));
            }
        }

        /// <summary>
        /// The token is cancelled before the groups are disposed, so work watching
        /// DestroyCancellationToken sees cancellation first. The NavigateToEvent subscription is
        /// then removed.
        /// </summary>
        public override void Destroy()
        {
            DestroyCancellationToken.Cancel();

            _onAppearingDisposables?.Dispose();
            _disposables?.Dispose();

            UnsubscribeFromNavigateToEvent();
        }

        /// <summary>
        /// Emits only changes to the named properties, delivered on the current-thread scheduler.
        /// </summary>
        protected IObservable<PropertyChangedEventArgs> OnChanged(params string[] propertyNamesFilter)
        {
            return this.OnPropertyChanges(propertyNamesFilter).ObserveOn(Scheduler.CurrentThread);
        }

        /// <summary>
        /// Expiry events are subscribed on the task pool and delivered on the dispatcher. A burst
        /// within one second becomes a single OnTokenExpired call with the last profile. The
        /// subscription joins OnAppearingDisposables, so call this after OnAppearing and expect it
        /// to end at OnDisappearing.
        /// </summary>
        protected void SubscribeForTokenExpiration(IProfileBasedRestClient profileBasedRestClient, IFennofenScheduler fennofenScheduler)
        {
            profileBasedRestClient.OnTokenExpired
                                  .SubscribeOn(fennofenScheduler.TaskPool)
                                  .ObserveOn(fennofenScheduler.Dispatcher)
                                  .Throttle(TimeSpan.FromSeconds(1))
                                  .SafeSubscribe(OnTokenExpired, ErrorCatcher)
                                  .DisposeWith(OnAppearingDisposables);
        }

        /// <summary>
        /// The error is shown before leaving the page. A FennofenViewModel does its own logout; other
        /// screens go back to the root and open the profiles list for the profile.
        /// </summary>
        protected async void OnTokenExpired(Profile profile)
        {
            // The error dialog is awaited, so navigation starts only after it returns.
            await DialogService.ShowErrorAsync(AppResources.AuthenticationFailed, "");

            await Device.InvokeOnMainThreadAsync((Func<Task>)(async () =>
            {
                if (this is FennofenViewModel fennofenViewModel)
                {
                    fennofenViewModel.CompleteLogout(profile);
                }
                else
                {
                    // The stack is reset to the root before ProfilesListViewModel opens, so the
                    // profiles list sits directly on the root.
                    await _navigationService.GoBackToRootAsync();
                    await _navigationService.NavigateTo<ProfilesListViewModel>(profile);
                }
            }));
        }

        /// <summary>
        /// Manual profiles go to ManualProfileAuthenticationViewModel and every other profile type
        /// to CreateNewProfileViewModel. Both are placed on top of the navigation stack.
        /// </summary>
        protected async void AdvancedAuthenticationExpiration(Profile profile)
        {
            var navType = profile.ProfileType == ProfileType.Manual ? typeof(ManualProfileAuthenticationViewModel) : typeof(CreateNewProfileViewModel);
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                await _navigationService.NavigateTo(navType, profile, true);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(() => _navigationService.NavigateTo(navType, profile, true));
            }

        }

        /// <summary>
        /// Switches on the nullable count. Zero returns null. A null collection has a null count,
        /// so it falls to the default branch with a null list. Multiple properties, or one that is
        /// not a picker, go to ParametersPopupViewModel.
        /// </summary>
        public async Task<List<ScriptParameter>> GetScriptParametersFromPopup(IReadOnlyCollection<IProperty> parameters)
        {
            switch (parameters?.Count)
            {
                case 0:
                    return null;
                case 1:
                    var property = parameters.First();
                    // A single picker property picks its popup by kind. Multi-select with
                    // MultipleManyToManyFieldSelection opens the multi item picker, and any other
                    // multi-select opens the multi value picker. A single select with
                    // OneToManyWithStaticDataAsTarget opens the single item picker, and anything
                    // else opens the single value picker.
                    if (property is BasePickerProperty pickerProperty)
                    {
                        if (pickerProperty is MultiSelectProperty)
                        {
                            if (pickerProperty.DtoType == ItemFieldTypeDTO.MultipleManyToManyFieldSelection)
                            {
                                await NavigateToAndGetResult<MultiSelectItemPickerPopupViewModel, List<IPickerValue>>(pickerProperty);
                            }
                            else
                            {
                                await NavigateToAndGetResult<MultiSelectValuePickerPopupViewModel, List<IPickerValue>>(pickerProperty);
                            }
                        }
                        else if (pickerProperty.DtoType == ItemFieldTypeDTO.OneToManyWithStaticDataAsTarget)
                        {
                            await NavigateToAndGetResult<SingleSelectItemPickerPopupViewModel, IPickerValue>(pickerProperty);
                        }
                        else
                        {
                            await NavigateToAndGetResult<SingleSelectValuePickerPopupViewModel, IPickerValue>(pickerProperty);
                        }

                        // The picker's returned value is ignored. Success is judged by whether the
                        // property now holds a value, and the original collection is then
                        // converted.
                        if (!pickerProperty.IsHasValue)
                            return null;

                        break;
                    }

                    goto default;
                default:
                    // The popup's returned list replaces parameters. A null result, such as no
                    // matching popup, ends with null.
                    parameters = await NavigateToAndGetResult<ParametersPopupViewModel, List<IProperty>>(parameters?.ToList());
                    if (parameters == null)
                        return null;
                    break;
            }

            return parameters.ToScriptParameters();
        }

        /// <summary>
        /// Returns false when loadParameters is set and the network is down, when stateTransition
        /// is null, when the parameter popup yields null, or when the required-fields popup yields
        /// null. Otherwise it sends the update and returns true.
        /// </summary>
        protected async Task<bool> ExecuteStateTransition(int? valueId, int itemId, StateTransition stateTransition, int itemServerId,
            IList<ItemProperty> itemProperties,
            int itemListId, bool loadParameters)
        {
            if (loadParameters)
            {
                if (!NetworkStateService.IsNetworkConnected)
                    return false;
            }

            if (stateTransition == null) return false;

            SingleClickCommandAsync.ResetLastClick();

            List<ScriptParameter> answeredParameters = null;

            // Starts from the parameters stored on the transition. When loadParameters is set and
            // the network is connected, they are replaced by the server response for this item,
            // with a null valueId sent as 0.
            var parametersResponse = stateTransition?.ScriptParameterResponse;
            if (loadParameters && NetworkStateService.IsNetworkConnected)
                parametersResponse = await ItemService.GetStateTransitionParameters(itemServerId, "sf7", valueId ?? 0);

            // The parameter popup is shown only when there is at least one parameter. If none is
            // asked for, answeredParameters stays null.
            if (parametersResponse?.Parameters?.Count > 0)
            {
                answeredParameters = await GetScriptParametersFromPopup(parametersResponse.Parameters);

                if (answeredParameters == null)
                    return false;
            }

            // Runs only when the feature is enabled and the server is reachable. The fields
            // checked are those in the required set, plus every Label field, whose ValueId fails
            // IsNotNull.
            if (FeatureChecker.IsEnabled(Features.CheckForRequiredFild) && NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                var requiredFields = await ItemService.GetRequiredFieldsIds(itemServerId, stateTransition.ToItemStatusId);
                if (requiredFields.Count > 0)
                {
                    var list = await ListService.GetListByServerListId(itemListId);
                    var item = await ItemService.GetById(itemId, true, true);
                    var fieldsToCheck = item.Properties.Where(property => requiredFields.Contains(property.PropertyId) ||
                                                                          property.ItemFieldType == ItemFieldTypeDTO.Label)
                                         .Where(p => !p.ValueId.IsNotNull())
                                         .ToList();

                    var request = new RequiredFieldsPopupRequest
                    {
                        ScreenLabel = stateTransition.ScreenLabel,
                        List = list,
                        RequiredFields = fieldsToCheck,
                    };
                    // Only a null result stops the transition. The returned list is not used
                    // further here.
                    var result = await NavigateToDialogAndGetResult<RequiredFieldsPopupViewModel, List<IProperty>>(request);
                    if (result == null)
                        return false;
                }
            }

            // Parameters stays null when no parameters were asked for. Value carries the target
            // status screen label.
            PropertyUpdateRequest request1 = new PropertyUpdateRequest()
            {
                ItemId = itemId,
                PropertyId = "sf7",
                ValueId = valueId,
                Parameters = answeredParameters?.ToUpdateItemInfoParameters(),
                Value = stateTransition?.ToItemStatusScreenLabel,
            };

            // Returns true once the update request has been handed to UpdateService.
            UpdateService.UpdateItemField(request1);
            return true;
        }

        /// <summary>
        /// Clearing the token lets SubscribeToNavigateToEvent tell that no subscription is active.
        /// </summary>
        private void UnsubscribeFromNavigateToEvent()
        {
            EventAggregator.UnsubscribeFromEvent<NavigateToEvent>(_navigateToListToken);
            _navigateToListToken = null;
        }
    }
}

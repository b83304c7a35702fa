using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Core.Navigation
{
    /// <summary>How a page is being returned to.</summary>
    public enum BackState
    {
        Refresh,
        RestoreFromCache,
        Update,
        Resume
    }

    public static class NavigationParameterKeys
    {
        public const string Data = "Data";
        public const string BackState = "BackState";
    }

    /// <summary>A navigation request sent through the event aggregator.</summary>
    public class NavigationData
    {
        public Type ViewModel { get; set; }
        public object Parameters { get; set; }
        public bool ClearStack { get; set; }

        private bool _taken;

        /// <summary>True for the first subscriber that asks: a request navigates once.</summary>
        internal bool Take()
        {
            var first = !_taken;
            _taken = true;
            return first;
        }
    }

    /// <summary>
    /// Asks the current page's view model to navigate (see NavigationData). A page keeps its
    /// subscription under the popups it opens, which subscribe too, so one subscriber takes each request.
    /// </summary>
    public class NavigateToEvent : PubSubEvent<NavigationData>
    {
        public override SubscriptionToken Subscribe(Action<NavigationData> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<NavigationData> filter) =>
            base.Subscribe(action, threadOption, keepSubscriberReferenceAlive, data => (filter == null || filter(data)) && data.Take());
    }

    public static class NavigationUtils
    {
        private static readonly ConcurrentDictionary<Type, string> PageNames = new ConcurrentDictionary<Type, string>();

        /// <summary>Records which page shows a view model; RegisterPageForNavigation does this.</summary>
        public static void MapViewModel(Type viewModelType, string pageName) => PageNames[viewModelType] = pageName;

        /// <summary>The registered page name of a view model, e.g. ListPageViewModel gives "ListPage".</summary>
        public static string GetPageName(Type viewModelType)
        {
            if (PageNames.TryGetValue(viewModelType, out var name))
            {
                return name;
            }

            throw new InvalidOperationException($"No page is registered for {viewModelType.Name}.");
        }

        /// <summary>The URI to navigate to: on top of the stack it replaces the stack with a navigation page holding the page;
        /// a popup is pushed over the current page whatever the flag.</summary>
        public static string GetNavigationUri(Type viewModelType, bool putOnTopOfTheNavigationStack) =>
            putOnTopOfTheNavigationStack && !typeof(Rg.Plugins.Popup.Pages.PopupPage).IsAssignableFrom(PageNavigationRegistry.GetPageType(GetPageName(viewModelType)))
                ? "/NavigationPage/" + GetPageName(viewModelType) : GetPageName(viewModelType);

        /// <summary>The parameters a navigation carries: given parameters as they are, any other object under "Data".</summary>
        public static INavigationParameters ToNavigationParameters(object parameters)
        {
            if (parameters is INavigationParameters navigationParameters)
            {
                return navigationParameters;
            }

            var result = new NavigationParameters();
            if (parameters != null)
            {
                result.Add(NavigationParameterKeys.Data, parameters);
            }

            return result;
        }

        /// <summary>The pages of the app's navigation stack, bottom first.</summary>
        public static IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var mainPage = Application.Current?.MainPage;
                if (mainPage == null)
                {
                    return new List<Page>();
                }

                var stack = mainPage.Navigation?.NavigationStack?.ToList() ?? new List<Page>();
                if (stack.Count == 0)
                {
                    stack.Add(mainPage);
                }

                return stack;
            }
        }

        public static bool CanGoBack => NavigationStack.Count > 1;
    }
}

namespace VelbeRa.Fennofen
{
    using VelbeRa.Fennofen.Core.Navigation;

    /// <summary>
    /// Navigation by view model on Prism's services. In the root namespace of the app's code, so
    /// every page and service finds it without a using.
    /// </summary>
    public static class NavigationExtensions
    {
        public static void RegisterPageForNavigation<TPage, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TViewModel : class
        {
            name = name ?? typeof(TPage).Name;
            containerRegistry.RegisterForNavigation<TPage, TViewModel>(name);
            NavigationUtils.MapViewModel(typeof(TViewModel), name);
        }

        public static Task<INavigationResult> NavigateTo<TViewModel>(this INavigationService navigationService, bool putOnTopOfTheNavigationStack = false) =>
            navigationService.NavigateTo(typeof(TViewModel), null, putOnTopOfTheNavigationStack);

        public static Task<INavigationResult> NavigateTo<TViewModel>(this INavigationService navigationService, object parameters,
            bool putOnTopOfTheNavigationStack = false) =>
            navigationService.NavigateTo(typeof(TViewModel), parameters, putOnTopOfTheNavigationStack);

        public static Task<INavigationResult> NavigateTo(this INavigationService navigationService, Type viewModelType, object parameters,
            bool putOnTopOfTheNavigationStack = false) =>
            navigationService.NavigateAsync(NavigationUtils.GetNavigationUri(viewModelType, putOnTopOfTheNavigationStack),
                NavigationUtils.ToNavigationParameters(parameters));

        /// <summary>The object a navigation carried under "Data" as T; default when absent or of another type.</summary>
        public static T GetData<T>(this INavigationParameters parameters) =>
            parameters != null && parameters.TryGetValue(NavigationParameterKeys.Data, out object data) && data is T typed ? typed : default;

        public static object GetData(this INavigationParameters parameters) =>
            parameters != null && parameters.TryGetValue(NavigationParameterKeys.Data, out object data) ? data : null;

        /// <summary>Asks the current page to navigate, from code that has no navigation service.</summary>
        public static void NavigateTo<TViewModel>(this IEventAggregator eventAggregator, object parameters = null, bool clearStack = false) =>
            eventAggregator.GetEvent<NavigateToEvent>().Publish(new NavigationData
            {
                ViewModel = typeof(TViewModel),
                Parameters = parameters,
                ClearStack = clearStack
            });

        public static void NavigateTo<TViewModel>(this IEventAggregator eventAggregator, bool clearStack) =>
            eventAggregator.NavigateTo<TViewModel>(null, clearStack);

        public static void UnsubscribeFromEvent<TEvent>(this IEventAggregator eventAggregator, SubscriptionToken token)
            where TEvent : EventBase, new()
        {
            if (token != null)
            {
                eventAggregator?.GetEvent<TEvent>().Unsubscribe(token);
            }
        }
    }
}

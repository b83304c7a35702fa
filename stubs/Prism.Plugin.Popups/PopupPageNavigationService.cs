// Stands in for Prism.Plugin.Popups: a Prism navigation service that shows PopupPages on the Rg
// popup stack (navigating to one pushes it, going back from one pops it), its registration, and
// the ClearPopupStackAsync extension.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public class PopupPageNavigationService : PageNavigationService
    {
        /// <summary>Popups that navigation pushed; only these get the Prism lifecycle when they
        /// close some other way (back button, background tap, a direct pop).</summary>
        private static readonly ConditionalWeakTable<PopupPage, object> Navigated = new ConditionalWeakTable<PopupPage, object>();
        private static IPopupNavigation _watched;

        protected IPopupNavigation PopupNavigation { get; }

        public PopupPageNavigationService(IPopupNavigation popupNavigation, IContainerProvider container) : base(container)
        {
            PopupNavigation = popupNavigation;
            lock (Navigated)
            {
                if (_watched == popupNavigation) return;
                if (_watched != null) _watched.Popped -= OnPopped;
                _watched = popupNavigation;
                popupNavigation.Popped += OnPopped;
            }
        }

        private static void OnPopped(object sender, PopupNavigationEventArgs e)
        {
            if (!Navigated.TryGetValue(e.Page, out _)) return;
            Navigated.Remove(e.Page);
            Closed(e.Page, CreateParameters(null, null, NavigationMode.Back), ((IPopupNavigation)sender).PopupStack.LastOrDefault());
        }

        /// <summary>The go-back lifecycle of a closed popup: OnNavigatedFrom on it, OnNavigatedTo
        /// on what is revealed (the next popup or the page), then Destroy.</summary>
        private static void Closed(PopupPage popup, INavigationParameters parameters, Page revealed)
        {
            PageUtilities.OnNavigatedFrom(popup, parameters);
            PageUtilities.OnNavigatedTo(revealed ?? PageUtilities.GetCurrentPage(Application.Current.MainPage), parameters);
            PageUtilities.DestroyPage(popup);
        }

        protected override Page GetCurrentPage() => PopupNavigation.PopupStack.LastOrDefault() ?? base.GetCurrentPage();

        protected override async Task DoPush(Page currentPage, Page page)
        {
            if (page is PopupPage popup)
            {
                Navigated.Remove(popup);
                Navigated.Add(popup, null);
                await PopupNavigation.PushAsync(popup);
            }
            else
            {
                // A page pushed from over popups closes them first (OnNavigatedFrom, Destroy).
                await ClearPopups(CreateParameters(null, null, NavigationMode.New), false);
                await base.DoPush(currentPage is PopupPage ? PageUtilities.GetCurrentPage(Application.Current.MainPage) : currentPage, page);
            }
        }

        protected override async Task GoBackInternal(INavigationParameters parameters)
        {
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            if (popup == null)
            {
                await base.GoBackInternal(parameters);
                return;
            }
            Navigated.Remove(popup);
            await PopupNavigation.RemovePageAsync(popup);
            Closed(popup, parameters, PopupNavigation.PopupStack.LastOrDefault());
        }

        protected override async Task GoBackToRootInternal(INavigationParameters parameters)
        {
            await ClearPopups(parameters, false);
            await base.GoBackToRootInternal(parameters);
        }

        /// <summary>An absolute navigation starts by closing the popups (Destroy, no OnNavigatedFrom,
        /// as for the pages it replaces).</summary>
        protected override async Task OnAbsoluteNavigating()
        {
            foreach (var popup in PopupNavigation.PopupStack.Reverse().ToList())
            {
                Navigated.Remove(popup);
                await PopupNavigation.RemovePageAsync(popup, false);
                PageUtilities.DestroyPage(popup);
            }
        }

        /// <summary>Popups the navigation opened sit over the new main page.</summary>
        protected override void OnMainPageReplaced()
        {
            foreach (var popup in PopupNavigation.PopupStack) popup.Parent = Application.Current.MainPage;
        }

        /// <summary>Closes every popup, top first, each with OnNavigatedFrom and Destroy; the page
        /// beneath then gets OnNavigatedTo when <paramref name="notifyRevealed"/>.</summary>
        internal async Task ClearPopups(INavigationParameters parameters, bool notifyRevealed)
        {
            foreach (var popup in PopupNavigation.PopupStack.Reverse().ToList())
            {
                Navigated.Remove(popup);
                await PopupNavigation.RemovePageAsync(popup);
                PageUtilities.OnNavigatedFrom(popup, parameters);
                PageUtilities.DestroyPage(popup);
            }
            if (notifyRevealed) PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(Application.Current.MainPage), parameters);
        }

        internal Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters) =>
            Run(() => ClearPopups(CreateParameters(null, parameters, NavigationMode.Back), true));
    }

    public static class PopupRegistrationExtensions
    {
        /// <summary>Makes navigation popup-aware and registers the shared popup stack as IPopupNavigation.</summary>
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IPopupNavigation), PopupNavigation.Instance);
            containerRegistry.Register(typeof(INavigationService), typeof(PopupPageNavigationService));
            containerRegistry.Register(typeof(INavigationService), typeof(PopupPageNavigationService), PrismApplicationBase.NavigationServiceName);
            return containerRegistry;
        }
    }
}

namespace Prism.Navigation
{
    using Prism.Plugin.Popups;

    public static class PopupNavigationExtensions
    {
        /// <summary>Closes all popups; the page beneath gets OnNavigatedTo (mode Back).</summary>
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null) =>
            ((PopupPageNavigationService)navigationService).ClearPopupStackAsync(parameters);
    }
}

// Stands in for Prism.Forms' PageUtilities (Prism.Common): finds the current page and calls the
// lifecycle interfaces on a page and its view model in Prism's way.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>The page the user sees under any popups: the top modal page (or the main
        /// page), followed down through navigation pages to their current page.</summary>
        public static Page GetCurrentPage(Page mainPage)
        {
            if (mainPage == null) return null;
            var page = mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            return GetOnNavigatedToTarget(page);
        }

        /// <summary>The page that receives OnNavigatedTo when <paramref name="page"/> is revealed.</summary>
        public static Page GetOnNavigatedToTarget(Page page)
        {
            while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
            return page;
        }

        /// <summary>Calls <paramref name="action"/> on the view if it is a <typeparamref name="T"/>,
        /// then on its binding context if that is one.</summary>
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT) action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T vm && !ReferenceEquals(vm, view)) action(vm);
        }

        public static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            if (view is T viewAsT) await action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T vm && !ReferenceEquals(vm, view)) await action(vm);
        }

        /// <summary>Before a page is shown: Initialize, InitializeAsync, OnNavigatingTo.</summary>
        public static async Task OnInitializedAsync(object page, INavigationParameters parameters)
        {
            if (page == null) return;
            InvokeViewAndViewModelAction<IInitialize>(page, v => v.Initialize(parameters));
            await InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, v => v.InitializeAsync(parameters));
            InvokeViewAndViewModelAction<INavigatingAware>(page, v => v.OnNavigatingTo(parameters));
        }

        public static void OnNavigatedFrom(object page, INavigationParameters parameters)
        {
            if (page != null) InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(object page, INavigationParameters parameters)
        {
            if (page != null) InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedTo(parameters));
        }

        /// <summary>Destroys a page that leaves navigation for good: its children first (a
        /// navigation page's stack from the top), then Destroy on page and view model; then its
        /// behaviours and binding context are dropped.</summary>
        public static void DestroyPage(Page page)
        {
            if (page == null) return;
            if (page is NavigationPage nav)
                foreach (var child in nav.Navigation.NavigationStack.Reverse().ToList()) DestroyPage(child);
            InvokeViewAndViewModelAction<IDestructible>(page, v => v.Destroy());
            page.Behaviors.Clear();
            page.BindingContext = null;
        }
    }
}

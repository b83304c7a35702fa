// Stands in for Prism.Forms' PageNavigationService: creates the page registered under a name,
// binds its view model, pushes or pops it and drives the Prism lifecycle in Prism's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : IPlatformNavigationService
    {
        /// <summary>Above zero while a navigation service moves pages; pops seen otherwise come
        /// from the device (back button) and get their lifecycle from the page behaviours.</summary>
        private static int _serviceDepth;

        public static bool IsNavigating => Volatile.Read(ref _serviceDepth) > 0;

        protected IContainerProvider Container { get; }

        /// <summary>
        /// Prism's own constructor also takes an application provider and a page behaviour factory,
        /// and reads the application through the provider; this one takes only the container and
        /// uses Application.Current.
        /// </summary>
        public PageNavigationService(IContainerProvider container)
        {
            Container = container;
        }

        protected static Application App => Application.Current;

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) =>
            Run(() => GoBackInternal(CreateParameters(null, parameters, NavigationMode.Back)));

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters) =>
            Run(() => GoBackToRootInternal(CreateParameters(null, parameters, NavigationMode.Back)));

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public Task<INavigationResult> NavigateAsync(Uri uri) => NavigateAsync(uri, null);

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters) =>
            NavigateAsync(uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString, parameters);

        /// <summary>"Page", "A/B" (relative: pushed over the current page) or "/NavigationPage/A"
        /// (absolute: a new main page replaces the old one, which is destroyed).</summary>
        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) =>
            Run(async () =>
            {
                var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                if (segments.Count == 0) throw new ArgumentException("Nothing to navigate to.", nameof(name));
                if (name.StartsWith("/") || App.MainPage == null)
                    await NavigateAbsolute(segments, parameters);
                else
                    while (segments.Count > 0) await NavigateRelative(segments, parameters);
            });

        protected static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            Interlocked.Increment(ref _serviceDepth);
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                // Prism reports failures in the result, not by throwing.
                Console.Error.WriteLine($"Prism navigation failed: {e}");
                return new NavigationResult { Exception = e };
            }
            finally
            {
                Interlocked.Decrement(ref _serviceDepth);
            }
        }

        /// <summary>The page navigation starts from (the popup plug-in puts popups first).</summary>
        protected virtual Page GetCurrentPage() => PageUtilities.GetCurrentPage(App.MainPage);

        private async Task NavigateRelative(Queue<string> segments, INavigationParameters parameters)
        {
            var current = GetCurrentPage();
            var segment = segments.Dequeue();
            var page = CreatePage(segment);
            if (page is NavigationPage nav) await FillNavigationPage(nav, segments, parameters);
            await DoNavigateAction(current, segment, page, parameters, () => DoPush(current, page));
        }

        private async Task NavigateAbsolute(Queue<string> segments, INavigationParameters parameters)
        {
            await OnAbsoluteNavigating();
            var oldMainPage = App.MainPage;
            var oldModals = oldMainPage?.Navigation.ModalStack.ToList() ?? new List<Page>();
            var segment = segments.Dequeue();
            var page = CreatePage(segment);
            if (page is NavigationPage nav) await FillNavigationPage(nav, segments, parameters);
            await DoNavigateAction(null, segment, page, parameters, null, () =>
            {
                App.MainPage = page;
                if (oldMainPage != null && oldMainPage != page) PageUtilities.DestroyPage(oldMainPage);
            });
            // The old modal pages go with the old main page, top first.
            for (var i = oldModals.Count - 1; i >= 0; i--)
            {
                await App.MainPage.Navigation.PopModalAsync(false);
                oldModals[i].SendDisappearing();
                PageUtilities.DestroyPage(oldModals[i]);
            }
            OnMainPageReplaced();
            while (segments.Count > 0) await NavigateRelative(segments, parameters);
        }

        /// <summary>The remaining segments become the navigation page's stack, the first as its root.</summary>
        private async Task FillNavigationPage(NavigationPage nav, Queue<string> segments, INavigationParameters parameters)
        {
            while (segments.Count > 0)
            {
                var segment = segments.Dequeue();
                var page = CreatePage(segment);
                var from = nav.CurrentPage ?? (Page)nav;
                await DoNavigateAction(from, segment, page, parameters, () => DoPush(nav, page));
            }
        }

        /// <summary>Called before an absolute navigation builds the new main page.</summary>
        protected virtual Task OnAbsoluteNavigating() => Task.CompletedTask;

        /// <summary>Called after an absolute navigation replaced the main page.</summary>
        protected virtual void OnMainPageReplaced()
        {
        }

        protected virtual Page CreatePage(string segment)
        {
            var name = UriSegmentName(segment);
            if (!(Container.Resolve(typeof(object), name) is Page page))
                throw new InvalidOperationException($"'{name}' is not a page registered for navigation.");
            ApplyPageBehaviors(page);
            if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        protected virtual void ApplyPageBehaviors(Page page)
        {
            // Prism's behaviour factory also adds a page scope behaviour and active-aware
            // behaviours for navigation and tabbed pages; this stub adds only these two.
            page.Behaviors.Add(new PageLifeCycleAwareBehavior());
            if (page is NavigationPage) page.Behaviors.Add(new NavigationPageSystemGoBackBehavior());
        }

        /// <summary>Prism's order: initialize the new page, show it, OnNavigatedFrom on the page
        /// left, then OnNavigatedTo on the new page; all with the same parameters.</summary>
        protected async Task DoNavigateAction(Page fromPage, string toSegment, Page toPage, INavigationParameters parameters,
                                              Func<Task> navigationAction, Action onNavigationActionCompleted = null)
        {
            // Prism first asks the page being left, through IConfirmNavigation or
            // IConfirmNavigationAsync, and fails the navigation when it refuses; this stub asks no
            // page and always goes on.
            var segmentParameters = CreateParameters(toSegment, parameters, NavigationMode.New);
            await PageUtilities.OnInitializedAsync(toPage, segmentParameters);
            if (navigationAction != null) await navigationAction();
            PageUtilities.OnNavigatedFrom(fromPage, segmentParameters);
            onNavigationActionCompleted?.Invoke();
            PageUtilities.OnNavigatedTo(toPage, segmentParameters);
        }

        /// <summary>Pushes onto the navigation page holding <paramref name="currentPage"/>, or
        /// modally when there is none (or the new page is itself a navigation page).</summary>
        protected virtual async Task DoPush(Page currentPage, Page page)
        {
            var nav = currentPage as NavigationPage ?? currentPage?.Parent as NavigationPage;
            if (nav != null && !(page is NavigationPage))
            {
                await nav.PushAsync(page);
                return;
            }
            var below = PageUtilities.GetCurrentPage(App.MainPage);
            await App.MainPage.Navigation.PushModalAsync(page);
            below?.SendDisappearing();
            page.SendAppearing();
        }

        protected virtual async Task GoBackInternal(INavigationParameters parameters)
        {
            // Going back also skips Prism's IConfirmNavigation check on the current page, so no
            // page can refuse to be left.
            var page = GetCurrentPage() ?? throw new InvalidOperationException("There is no page to go back from.");
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            var nav = page.Parent as NavigationPage;
            Page popped;
            if (nav != null && nav.Navigation.NavigationStack.Count > 1)
                popped = await nav.PopAsync();
            else if (modal != null)
            {
                popped = await App.MainPage.Navigation.PopModalAsync();
                popped.SendDisappearing();
                PageUtilities.GetCurrentPage(App.MainPage)?.SendAppearing();
            }
            else
                throw new InvalidOperationException("The main page cannot be popped.");
            PageUtilities.OnNavigatedFrom(page, parameters);
            PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(App.MainPage), parameters);
            PageUtilities.DestroyPage(popped);
        }

        protected virtual async Task GoBackToRootInternal(INavigationParameters parameters)
        {
            var page = PageUtilities.GetCurrentPage(App.MainPage);
            var nav = page?.Parent as NavigationPage ?? throw new InvalidOperationException("The current page is not in a navigation page.");
            var pagesToDestroy = nav.Navigation.NavigationStack.Skip(1).Reverse().ToList();
            var root = nav.RootPage;
            await nav.PopToRootAsync();
            foreach (var destroyPage in pagesToDestroy)
            {
                PageUtilities.OnNavigatedFrom(destroyPage, parameters);
                PageUtilities.DestroyPage(destroyPage);
            }
            PageUtilities.OnNavigatedTo(root, parameters);
        }

        /// <summary>The segment's query, then the caller's parameters, with the navigation mode.</summary>
        protected static INavigationParameters CreateParameters(string segment, INavigationParameters parameters, NavigationMode mode)
        {
            var query = segment != null && segment.Contains("?") ? segment.Substring(segment.IndexOf('?')) : null;
            var result = new NavigationParameters(query) { Mode = mode };
            if (parameters != null)
                foreach (var entry in parameters) result.Add(entry.Key, entry.Value);
            return result;
        }

        protected static string UriSegmentName(string segment) =>
            segment.Contains("?") ? segment.Substring(0, segment.IndexOf('?')) : segment;
    }
}

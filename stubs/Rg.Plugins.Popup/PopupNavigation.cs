// Stands in for Rg.Plugins.Popup's PopupNavigation service, its Android entry points (Popup.Init,
// Popup.SendBackPressed) and the INavigation extensions: one process-wide popup stack over the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated) { Page = page; IsAnimated = isAnimated; }
        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<Events.PopupNavigationEventArgs> Pushed;
        event EventHandler<Events.PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Events;

    public static class PopupNavigation
    {
        private static IPopupNavigation _instance;

        public static IPopupNavigation Instance => _instance ?? (_instance = new PopupNavigationImpl());

        public static void SetInstance(IPopupNavigation instance) => _instance = instance;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();
        private readonly Dictionary<PopupPage, Task> _removing = new Dictionary<PopupPage, Task>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            _stack.Add(page);
            // The popup sits over the main page, as the platform layer attaches it there.
            page.Parent = Application.Current?.MainPage;
            if (animate) page.PreparingAnimation();
            page.SendAppearing();
            if (animate) await page.AppearingAnimation();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            foreach (var page in _stack.AsEnumerable().Reverse().ToList()) await RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_removing.TryGetValue(page, out var running)) return running;
            if (!_stack.Contains(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            var task = Remove(page, animate);
            if (!task.IsCompleted) _removing[page] = task;
            return task;
        }

        private async Task Remove(PopupPage page, bool animate)
        {
            try
            {
                if (animate) await page.DisappearingAnimation();
                page.SendDisappearing();
                if (animate) page.DisposingAnimation();
                _stack.Remove(page);
                page.Parent = null;
            }
            finally
            {
                _removing.Remove(page);
            }
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Android start-up call; the stack needs no platform host here.</summary>
        public static void Init(object context) => IsInitialized = true;

        /// <summary>The activity's back press: the top popup takes it (and closes unless it
        /// handles it); without popups the activity's own handler runs.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var navigation = PopupNavigation.Instance;
            if (navigation.PopupStack.Count > 0)
            {
                var last = navigation.PopupStack[navigation.PopupStack.Count - 1];
                // When the top popup does not handle the press, this stub removes that same page
                // if it is still open; Rg.Plugins.Popup instead pops whatever page is on top when
                // the queued call runs.
                if (!last.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (navigation.PopupStack.Contains(last)) await navigation.RemovePageAsync(last);
                    });
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

    }
}

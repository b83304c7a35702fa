// Stands in for Prism's navigation contracts (Prism.Navigation): parameters, results, modes, the
// lifecycle interfaces pages and view models implement, and the page-name registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public enum NavigationMode { Back, New, Forward, Refresh }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        IEnumerable<string> Keys { get; }
        /// <summary>The first value under <paramref name="key"/>, or null when there is none.</summary>
        object this[string key] { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        IEnumerable<T> GetValues<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>Key/value pairs handed to the pages of one navigation; the navigation mode travels
    /// beside them, outside <see cref="Keys"/>.</summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();
        internal NavigationMode? Mode;

        public NavigationParameters()
        {
        }

        /// <summary>Reads a query such as "id=3&amp;name=x" (a leading '?' is allowed).</summary>
        public NavigationParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty);
            }
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key).ToList();

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => TryGetValue<T>(key, out var value) ? value : default;

        public IEnumerable<T> GetValues<T>(string key) =>
            _entries.Where(e => e.Key == key).Select(e => (T)Convert(e.Value, typeof(T))).ToList();

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key) continue;
                value = (T)Convert(entry.Value, typeof(T));
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// When the parameters carry no mode, GetNavigationMode gives New in this stub; Prism throws an
    /// ArgumentNullException there instead.
    /// </summary>
    public static class NavigationParametersExtensions
    {
        /// <summary>How the page receiving these parameters was reached; parameters not made by
        /// a navigation count as a new arrival.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) =>
            (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(Uri uri);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    public interface IPlatformNavigationService : INavigationService
    {
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters);
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>Pops every page above the root of the current navigation page; the root gets
        /// OnNavigatedTo with these parameters.</summary>
        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters = null) =>
            ((IPlatformNavigationService)navigationService).GoBackToRootAsync(parameters);
    }

    /// <summary>The pages registered for navigation, by name.</summary>
    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType)
        {
            lock (Pages) Pages[name] = pageType;
        }

        public static Type GetPageType(string name)
        {
            lock (Pages) return Pages.TryGetValue(name, out var type) ? type : null;
        }

        /// <summary>The name a page type was last registered under, or null.</summary>
        public static string GetPageName(Type pageType)
        {
            lock (Pages) return Pages.LastOrDefault(p => p.Value == pageType).Key;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Core.Reactive
{
    /// <summary>The schedulers the app runs Rx work on.</summary>
    public interface IFennofenScheduler
    {
        IScheduler TaskPool { get; }

        /// <summary>The UI thread.</summary>
        IScheduler Dispatcher { get; }
        IScheduler CurrentThread { get; }
    }

    public class FennofenScheduler : IFennofenScheduler
    {
        public IScheduler TaskPool => TaskPoolScheduler.Default;
        public IScheduler Dispatcher { get; } = new MainThreadScheduler();
        public IScheduler CurrentThread => CurrentThreadScheduler.Instance;
    }

    /// <summary>Runs scheduled work on the Forms UI thread (inline before Forms is up).</summary>
    public class MainThreadScheduler : LocalScheduler
    {
        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var cancel = new SingleAssignmentDisposable();
            var inner = new SerialDisposable();

            void Run()
            {
                if (!cancel.IsDisposed)
                {
                    inner.Disposable = action(this, state);
                }
            }

            var due = Scheduler.Normalize(dueTime);
            if (due == TimeSpan.Zero)
            {
                Post(Run);
            }
            else
            {
                cancel.Disposable = DefaultScheduler.Instance.Schedule(due, () => Post(Run));
            }

            return new CompositeDisposable(cancel, inner);
        }

        private static void Post(Action action)
        {
            if (Device.PlatformServices == null)
            {
                action();
            }
            else
            {
                Device.BeginInvokeOnMainThread(action);
            }
        }
    }

    public static class ObservableExtensions
    {
        /// <summary>Adds the subscription to the bag, so disposing the bag ends it.</summary>
        public static T DisposeWith<T>(this T disposable, CompositeDisposable disposables) where T : IDisposable
        {
            if (disposables == null)
            {
                throw new ArgumentNullException(nameof(disposables));
            }

            disposables.Add(disposable);
            return disposable;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) =>
            source == null ? new ObservableCollection<T>() : new ObservableCollection<T>(source);

        /// <summary>Awaits the task without coming back to the caller's (UI) context.</summary>
        public static ConfiguredTaskAwaitable ContinueOnBackgroundThread(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> ContinueOnBackgroundThread<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}

namespace VelbeRa.Fennofen.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static bool IsNotNull<T>(this T value) => value != null;

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) => new HashSet<T>(source ?? Enumerable.Empty<T>());

        /// <summary>
        /// Orders the elements by where their key stands in the given order; elements whose key
        /// is not listed keep their relative order after the listed ones. Keys compare ignoring case.
        /// </summary>
        public static IEnumerable<T> SortBy<T>(this IEnumerable<T> source, IEnumerable<string> order, Func<T, string> keySelector)
        {
            var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in order ?? Enumerable.Empty<string>())
            {
                if (key != null && !positions.ContainsKey(key))
                {
                    positions[key] = positions.Count;
                }
            }

            return (source ?? Enumerable.Empty<T>())
                .Select((item, index) => (item, index))
                .OrderBy(x => keySelector(x.item) is string k && positions.TryGetValue(k, out var p) ? p : int.MaxValue)
                .ThenBy(x => x.index)
                .Select(x => x.item);
        }

        /// <summary>Same elements in the same order; two nulls are equal, null and empty are not.</summary>
        public static bool IsEqualTo<T>(this IEnumerable<T> source, IEnumerable<T> other)
        {
            if (source == null || other == null)
            {
                return source == null && other == null;
            }

            return source.SequenceEqual(other);
        }

        /// <summary>A list holding the value, or an empty list for null.</summary>
        public static List<T> ToSafeList<T>(this T value) => value == null ? new List<T>() : new List<T> { value };

        /// <summary>The list itself, or an empty list for null.</summary>
        public static List<T> ToSafeList<T>(this List<T> list) => list ?? new List<T>();

        /// <summary>"a, b" after the prefix ("Fill in the fields a, b"); nothing at all for no elements.</summary>
        public static string JoinWithComma<T>(this IEnumerable<T> source, string prefix = null)
        {
            var items = (source ?? Enumerable.Empty<T>()).ToList();
            if (items.Count == 0)
            {
                return string.Empty;
            }

            var joined = string.Join(", ", items);
            return string.IsNullOrEmpty(prefix) ? joined : prefix + " " + joined;
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static bool EndsWithIgnoreCase(this string value, string suffix) =>
            value != null && suffix != null && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);

        /// <summary>The number before the first underscore ("12_3" gives 12); 0 when there is none.</summary>
        public static int ToInt(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            var head = value.Split('_')[0].Trim();
            return int.TryParse(head, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        public static string AppendIfNotAdded(this string value, string suffix) =>
            value == null || value.EndsWith(suffix, StringComparison.Ordinal) ? value : value + suffix;

        /// <summary>The value as text; null stays null.</summary>
        public static string AsString(this object value) => value?.ToString();

        /// <summary>The server address of a link: scheme and host with a closing slash ("https://host/").</summary>
        public static string AppendUri(this Uri uri) => uri == null ? null : $"{uri.Scheme}://{uri.Authority}/";

        public static string MakeSpaceCharactersURLCompatible(this string value) => value?.Replace(" ", "%20");

        /// <summary>"ListPageViewModel" gives ["List", "Page", "View", "Model"].</summary>
        public static string[] SplitCamelCase(this string value) =>
            string.IsNullOrEmpty(value) ? new string[0] : Regex.Split(value, @"(?<!^)(?=[A-Z])");

        public static string StripHtmlTags(this string value) =>
            value == null ? null : System.Net.WebUtility.HtmlDecode(Regex.Replace(value, "<[^>]*>", string.Empty));

        /// <summary>"Café" gives "Cafe".</summary>
        public static string RemoveDiacritics(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder();
            foreach (var c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>The title shown for an item: the title field's text, else the item's own title.</summary>
        public static string FormatItemTitle(this string title, Item item)
        {
            var text = string.IsNullOrWhiteSpace(title) ? item?.Title : title;
            return text?.Replace("\r", " ").Replace("\n", " ").Trim();
        }
    }

    public static class NumberExtensions
    {
        /// <summary>Short counts: 999 stays "999", 1250 gives "1.2k", 2500000 gives "2.5M".</summary>
        public static string SmartRound(this int value)
        {
            var abs = Math.Abs((long)value);
            if (abs < 1000)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            var (divisor, suffix) = abs < 1000000 ? (1000d, "k") : (1000000d, "M");
            var rounded = Math.Floor(abs / divisor * 10) / 10 * Math.Sign(value);
            return rounded.ToString("0.#", CultureInfo.InvariantCulture) + suffix;
        }
    }

    /// <summary>
    /// List keys: a list is "list" + its number ("list12"), a smart list (selection) is
    /// "smartlist" + its number ("smartlist7").
    /// </summary>
    public static class ListExtensions
    {
        public const string ListPrefix = "list";
        public const string SmartListPrefix = "smartlist";

        public static bool IsSmartListId(this string listId) =>
            listId != null && listId.StartsWith(SmartListPrefix, StringComparison.OrdinalIgnoreCase) && HasNumber(listId, SmartListPrefix);

        public static bool IsListId(this string listId) =>
            listId != null && listId.StartsWith(ListPrefix, StringComparison.OrdinalIgnoreCase) && HasNumber(listId, ListPrefix);

        public static string ToFennofenListId(this int id, bool isSmartList = false) => (isSmartList ? SmartListPrefix : ListPrefix) + id.ToString(CultureInfo.InvariantCulture);

        public static string GetStringListId(int listId) => listId.ToFennofenListId();

        /// <summary>The number of a list or smart list key; -1 for anything else.</summary>
        public static int GetListOrSmartListId(this string listId)
        {
            if (IsSmartListId(listId))
            {
                return int.Parse(listId.Substring(SmartListPrefix.Length), CultureInfo.InvariantCulture);
            }

            if (IsListId(listId))
            {
                return int.Parse(listId.Substring(ListPrefix.Length), CultureInfo.InvariantCulture);
            }

            return int.TryParse(listId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var plain) ? plain : -1;
        }

        /// <summary>The server's number of a list key ("list12" gives 12, a plain "12" too).</summary>
        public static int ToRemoteListId(this string listId) => GetListOrSmartListId(listId);

        /// <summary>A server list id as the number the create-child data compares with.</summary>
        public static int ConvertToListIntId(this int listId) => listId;

        public static int ConvertToListIntId(this string listId) => GetListOrSmartListId(listId);

        /// <summary>
        /// The list key an item picker draws from: a list or smart-list key inside the picker id
        /// ("list12", or "smartlist7" in "smartlist7_sf3"), else a leading number ("12_sf3" gives "list12").
        /// </summary>
        public static string ExtractListStringIdFromPickerId(this string pickerId)
        {
            if (string.IsNullOrEmpty(pickerId))
            {
                return null;
            }

            var match = Regex.Match(pickerId, @"(smartlist|list)\d+", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return match.Value.ToLowerInvariant();
            }

            var number = Regex.Match(pickerId, @"^\d+");
            return number.Success ? ListPrefix + number.Value : null;
        }

        public static PickerGroupModelCore ToPickerGroupModel(this IGrouping<int?, ListEntity> workspaceLists)
        {
            var first = workspaceLists.FirstOrDefault();
            return new PickerGroupModelCore { Id = workspaceLists.Key ?? 0, Label = first?.Workspace, Sequence = workspaceLists.Key ?? 0 };
        }

        private static bool HasNumber(string listId, string prefix) =>
            listId.Length > prefix.Length && listId.Substring(prefix.Length).All(char.IsDigit);
    }

    public static class MediaExtensions
    {
        public static MediaFile ToMediaFile(this Xamarin.Essentials.FileResult file) => file == null ? null : new MediaFile(file.FullPath);

        public static MediaFile ToMediaFile(this Plugin.Media.Abstractions.MediaFile file) => file == null ? null : new MediaFile(file.Path);
    }

    public static class DateTimeExtensions
    {
        /// <summary>"just now", "5 min ago", "3 h ago", "2 d ago"; older than a week gives the short date.</summary>
        public static string TimeAgo(this DateTime dateTime) => TimeAgo(dateTime, DateTime.Now);

        public static string TimeAgo(this DateTime dateTime, DateTime now)
        {
            var span = now - dateTime;
            if (span < TimeSpan.FromMinutes(1))
            {
                return "just now";
            }

            if (span < TimeSpan.FromHours(1))
            {
                return $"{(int)span.TotalMinutes} min ago";
            }

            if (span < TimeSpan.FromDays(1))
            {
                return $"{(int)span.TotalHours} h ago";
            }

            return span < TimeSpan.FromDays(7) ? $"{(int)span.TotalDays} d ago" : dateTime.ToString("d", CultureInfo.CurrentCulture);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>Errors whose message is meant for the user (the app's own, and network failures).</summary>
        public static bool IsKnownException(this Exception exception) =>
            exception is FennofenException || exception is HttpRequestException || exception is TaskCanceledException || exception is TimeoutException;
    }

    public static class TaskExtensions
    {
        /// <summary>Starts the task without awaiting it; a failure is logged, not lost.</summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Analytics.Analytics.Exception(e);
                onException?.Invoke(e);
            }
        }
    }

    public static class PropertyExtensions
    {
        public static IEnumerable<ItemPropertyDTO> ToItemPropertiesDTO(this IEnumerable<ItemProperty> properties) =>
            (properties ?? Enumerable.Empty<ItemProperty>()).Select(p => p.ToDto());

        public static IEnumerable<ItemProperty> ToItemProperties(this IEnumerable<IProperty> properties) =>
            (properties ?? Enumerable.Empty<IProperty>()).Select(p => p.ToItemPropertyModel());

        /// <summary>Script parameter answers from the parameter popup's fields.</summary>
        public static List<ScriptParameter> ToScriptParameters(this IEnumerable<IProperty> properties) =>
            (properties ?? Enumerable.Empty<IProperty>()).Select(p => new ScriptParameter
            {
                ParameterId = p.PropertyId,
                Code = p.Code,
                Value = p.Value,
                ValueId = p.ValueId,
                SelectedValueIds = p.SelectedValueIds?.ToList(),
                Type = p.DtoType
            }).ToList();

        /// <summary>
        /// The answers as the server's item update parameters: the field number of the parameter
        /// id ("sf12" gives 12) and the answer (selected ids, else the value id, else the value).
        /// </summary>
        public static List<PropertyValue> ToUpdateItemInfoParameters(this IEnumerable<ScriptParameter> parameters) =>
            (parameters ?? Enumerable.Empty<ScriptParameter>()).Select(p => new PropertyValue
            {
                Id = int.TryParse(new string((p.ParameterId ?? string.Empty).Where(char.IsDigit).ToArray()), out var id) ? id : (int?)null,
                Value = p.SelectedValueIds != null && p.SelectedValueIds.Count > 0 ? (object)p.SelectedValueIds : p.ValueId.HasValue ? p.ValueId.Value : p.Value
            }).ToList();

        /// <summary>The job key of a field update of an item, e.g. item 12 and "sf7" give "12_sf7".</summary>
        public static string GetUpdateItemFieldJobId(this int itemId, string propertyId) => $"{itemId}_{propertyId}";

        /// <summary>The concrete kind of a stored attachment, by its extension.</summary>
        public static Attachment ResolveType(this Attachment attachment)
        {
            if (attachment == null || attachment is ImageAttachment || attachment is FileAttachment || attachment is CommentAttachment || attachment is AttachmentLoadingPlaceholder)
            {
                return attachment;
            }

            Attachment typed = AttachmentTypes.FromExtension(attachment.Extension) == AttachmentType.Image ? new ImageAttachment() : (Attachment)new FileAttachment();
            typed.Id = attachment.Id;
            typed.ServerId = attachment.ServerId;
            typed.ItemId = attachment.ItemId;
            typed.CustomFieldId = attachment.CustomFieldId;
            typed.LocalFilePath = attachment.LocalFilePath;
            typed.FullSizeImagePath = attachment.FullSizeImagePath;
            typed.ThumbnailPath = attachment.ThumbnailPath;
            typed.FileName = attachment.FileName;
            typed.MimeType = attachment.MimeType;
            typed.CreatedBy = attachment.CreatedBy;
            typed.CreationDate = attachment.CreationDate;
            typed.Description = attachment.Description;
            typed.CanDelete = attachment.CanDelete;
            typed.CanAnnotate = attachment.CanAnnotate;
            return typed;
        }
    }
}

namespace VelbeRa.Fennofen
{
    /// <summary>
    /// ForEach for any sequence. It sits in the root namespace of the app's code, so it is found
    /// before Xamarin.Forms.Internals' ForEach in files that import both.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                return;
            }

            foreach (var item in source.ToList())
            {
                action(item);
            }
        }

        /// <summary>For lists and collections; preferred over other ForEach extensions on IEnumerable.</summary>
        public static void ForEach<T>(this IList<T> source, Action<T> action) => ((IEnumerable<T>)source).ForEach(action);
    }
}

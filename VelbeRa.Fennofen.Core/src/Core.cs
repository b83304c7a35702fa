using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using LocalizationResources;
using VelbeRa.Fennofen.Core.Entities;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Core
{
    /// <summary>Fixed settings of the app.</summary>
    public static class Config
    {
        /// <summary>Where the map opens when the device has no position (Amsterdam).</summary>
        public static Models.Location DefaultLocation => new Models.Location(52.3676, 4.9041);

        public static int WorkspacesInNavigatorLimit => 5;
        public static string Oauth2HeaderPrefix => "Bearer ";
        public static int MaxIncorrectPinAttemptsBeforeDeleteProfile => 5;

        /// <summary>Screen width in device-independent units, read from the device display.</summary>
        public static double DisplayScreenWidth => ScreenSize(true);

        public static double DisplayScreenHeight => ScreenSize(false);

        private static double ScreenSize(bool width)
        {
            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var density = info.Density > 0 ? info.Density : 1;
            return (width ? info.Width : info.Height) / density;
        }
    }
}

namespace VelbeRa.Fennofen.Core
{
    using Prism.Ioc;
    using VelbeRa.Fennofen.Core.Analytics;
    using VelbeRa.Fennofen.Core.Analytics.EventBuilder;
    using VelbeRa.Fennofen.Core.Analytics.Storage;
    using VelbeRa.Fennofen.Core.Analytics.Sync;
    using VelbeRa.Fennofen.Core.Reactive;
    using VelbeRa.Fennofen.Core.Services;
    using VelbeRa.Fennofen.Core.Services.ControlsService;
    using VelbeRa.Fennofen.Core.Services.FileService;
    using VelbeRa.Fennofen.Core.Services.UserActivityService;

    /// <summary>
    /// Registers the Core services in the app's container. It runs before the app's and the
    /// platform's own registrations, which replace any of these they register again.
    /// </summary>
    public static class CoreInitializer
    {
        public static void Register(IContainerRegistry registry)
        {
            registry.RegisterSingleton<IEventBuilder, EventBuilder>();
            registry.RegisterSingleton<IEventStorage, EventStorage>();
            registry.RegisterSingleton<IAnalytics, AnalyticsService>();
            registry.RegisterSingleton<IEventLogUploader, ServerEventLogUploader>();
            registry.RegisterSingleton<IAzureEventLogSync, AzureEventLogSync>();
            registry.RegisterSingleton<IFennofenScheduler, FennofenScheduler>();
            registry.RegisterSingleton<IControlsService, ControlsService>();
            registry.RegisterSingleton<IUserActivityService, UserActivityService>();
            registry.RegisterSingleton<ISettingsService, SettingsService>();
            registry.RegisterSingleton<IFileService, FileService>();
            registry.RegisterSingleton<Services.AppLinksService.IAppLinksService, Services.AppLinksService.AppLinksService>();
            registry.RegisterSingleton<MobileApi.Controllers.Interfaces.IItemsController, MobileApi.Controllers.ItemsController>();
            CoreServices.Register(registry);
            CoreDataServices.Register(registry);
            CoreSync.Register(registry);
        }
    }
}

namespace VelbeRa.Fennofen.Core.DI
{
    /// <summary>Resolves services; the app's container stands behind it.</summary>
    public interface IContainer
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    /// <summary>Service locator for code that is not built by the container.</summary>
    public static class AppContainer
    {
        public static IContainer Container { get; set; }

        public static T Resolve<T>()
        {
            if (Container == null)
            {
                throw new InvalidOperationException("AppContainer.Container must be set before anything is resolved.");
            }

            return Container.Resolve<T>();
        }
    }

    /// <summary>Platform measurements of the page chrome.</summary>
    public interface IUiManipulation
    {
        /// <summary>Pads the header view for the status bar; returns the insets used (top above, bottom below).</summary>
        Task<Thickness> SetPageHeaderThickness(View header);

        Task<Thickness> GetSafeArea();
    }
}

namespace VelbeRa.Fennofen.Core.Exceptions
{
    /// <summary>An error with a message for the user.</summary>
    public class FennofenException : Exception
    {
        public FennofenException(string message) : base(message)
        {
        }

        public FennofenException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A failed call to the server, with the kind of failure.</summary>
    public class FennofenApiException : FennofenException
    {
        public enum ErrorEnum
        {
            UNKNOWN_ERROR = 0,
            NetworkConnection,
            Timeout,
            Unauthorized,
            NO_ACCESS,
            ItemNotFound,
            ITEM_NOT_FOUND = ItemNotFound,
            ProxyAuthenticationRequired,
            ProxyAuthRequired = ProxyAuthenticationRequired,
            GenericWebApiException,
            InvalidFeedback,
            ScriptDefaultBooleanException,
            BadRequest,
            ServerError
        }

        public FennofenApiException(ErrorEnum errorType) : this(errorType, null)
        {
        }

        public FennofenApiException(ErrorEnum errorType, string message, Exception innerException = null)
            : base(string.IsNullOrEmpty(message) ? DefaultMessage(errorType) : message, innerException)
        {
            ErrorType = errorType;
        }

        public ErrorEnum ErrorType { get; }

        /// <summary>The server could not be reached: no connection, or no answer in time.</summary>
        public bool IsOutOfReach => ErrorType == ErrorEnum.NetworkConnection || ErrorType == ErrorEnum.Timeout;

        /// <summary>The status code of the server's answer, when there was one.</summary>
        public int? StatusCode { get; set; }

        /// <summary>The user-facing text of an error kind.</summary>
        public static string DefaultMessage(ErrorEnum errorType)
        {
            switch (errorType)
            {
                case ErrorEnum.NetworkConnection:
                case ErrorEnum.Timeout:
                    return AppResources.CannotConnectToTheServer;
                case ErrorEnum.Unauthorized:
                case ErrorEnum.NO_ACCESS:
                    return AppResources.NoAccess;
                case ErrorEnum.ItemNotFound:
                    return AppResources.PageCouldNotBeOpened;
                case ErrorEnum.ProxyAuthenticationRequired:
                    return AppResources.AuthenticationFailed;
                default:
                    return AppResources.UnknownErrorMessage;
            }
        }

        /// <summary>The error kind of an HTTP status code.</summary>
        public static ErrorEnum FromStatusCode(int statusCode)
        {
            switch (statusCode)
            {
                case 400:
                    return ErrorEnum.BadRequest;
                case 401:
                    return ErrorEnum.Unauthorized;
                case 403:
                    return ErrorEnum.NO_ACCESS;
                case 404:
                    return ErrorEnum.ItemNotFound;
                case 407:
                    return ErrorEnum.ProxyAuthenticationRequired;
                case 408:
                case 504:
                    return ErrorEnum.Timeout;
                default:
                    return statusCode >= 500 ? ErrorEnum.ServerError : ErrorEnum.UNKNOWN_ERROR;
            }
        }
    }

    /// <summary>Raised when a profile for the same server and user is created again.</summary>
    public class ProfileAlreadyExistsException : FennofenException
    {
        public ProfileAlreadyExistsException(Profile profile) : base(AppResources.LoginUnsuccessful)
        {
            Profile = profile;
        }

        /// <summary>The profile that already exists.</summary>
        public Profile Profile { get; }
    }

    public class NoActiveProfileException : FennofenException
    {
        public NoActiveProfileException() : base(AppResources.LoginErrorMessage)
        {
        }
    }

    public class ValidationException : FennofenException
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}

namespace VelbeRa.Fennofen
{
    using System.Linq;

    /// <summary>
    /// Field ids with a fixed role on the item screens. The app names it as Core.Common's
    /// Constants, but Core.Common.Constants is also a namespace (WebViewActionStrings), and a
    /// namespace and a class cannot share a name; in the app's root namespace every caller finds it.
    /// </summary>
    public static class Constants
    {
        /// <summary>The fields shown in the item header rather than in a tab (title, number, status, ...).</summary>
        public static IEnumerable<string> InfoProperties { get; } = new[] { "sf1", "sf2", "sf3", "sf4", "sf5", "sf6", "sf7" };

        /// <summary>InfoProperties in lower case for fast look-ups.</summary>
        public static HashSet<string> InfoPropertiesHasSet { get; } = new HashSet<string>(InfoProperties.Select(p => p.ToLowerInvariant()));

        /// <summary>The header fields that hold dates (created, modified).</summary>
        public static HashSet<string> DateTimeProps { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "sf4", "sf5" };
    }
}

namespace VelbeRa.Fennofen.Core.Common.Constants
{
    /// <summary>
    /// Actions of the messages the app posts into its web views (the class Constants is in the
    /// root namespace so that this namespace can exist).
    /// </summary>
    public static class WebViewActionStrings
    {
        /// <summary>An item was synchronised; the data is its id, so the page reloads that card.</summary>
        public const string ItemSync = "ItemSync";
    }
}

namespace VelbeRa.Fennofen.Core.Localization
{
    using System.Threading;

    /// <summary>Switches the app's culture and time zone.</summary>
    public static class LanguageHelper
    {
        /// <summary>The time zone the app shows times in.</summary>
        public static TimeZoneInfo TimeZone { get; private set; } = TimeZoneInfo.Local;

        /// <summary>Formatting culture (dates, numbers), e.g. "en-GB".</summary>
        public static void ChangeLocale(string locale)
        {
            var culture = Culture(locale);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>Language of the texts, e.g. "en"; also the culture of AppResources.</summary>
        public static void ChangeLanguage(string language)
        {
            var culture = Culture(language);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            AppResources.Culture = culture;
        }

        /// <summary>IANA or Windows time zone id; an unknown id leaves the zone as it was.</summary>
        public static bool ChangeTimeZone(string timeZoneId)
        {
            try
            {
                TimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                return true;
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>A time in the app's time zone.</summary>
        public static DateTime ToAppTime(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZone);

        private static CultureInfo Culture(string name)
        {
            try
            {
                return string.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}

namespace VelbeRa.Fennofen.Core.Serialization
{
    using Newtonsoft.Json;

    /// <summary>The app's JSON settings in one place.</summary>
    public static class SerializeHelper
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        /// <summary>Null or empty text gives default(T).</summary>
        public static T Deserialize<T>(string json) => string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json, Settings);
    }
}

namespace VelbeRa.Fennofen.Core.Utils
{
    /// <summary>Runs work on the UI thread once Forms is up; before that (and in tests) on the caller's thread.</summary>
    public static class UiThread
    {
        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            if (Device.PlatformServices == null || !Device.IsInvokeRequired)
            {
                return Task.FromResult(func());
            }

            return Device.InvokeOnMainThreadAsync(func);
        }

        public static Task InvokeAsync(Action action) => InvokeAsync(() =>
        {
            action();
            return true;
        });
    }
}

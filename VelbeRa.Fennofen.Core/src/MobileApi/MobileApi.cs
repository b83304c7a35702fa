using EmbedIO.WebApi;

namespace VelbeRa.Fennofen.Core.MobileApi
{
    /// <summary>Where the app's own web server listens for its embedded web views.</summary>
    public static class MobileApiParameters
    {
        public const int Port = 8085;
        public static string BaseUrl => $"http://127.0.0.1:{Port}";
    }
}

namespace VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces
{
    /// <summary>A controller the mobile web server hosts under its base route.</summary>
    public interface IMobileController
    {
        string BaseRoute { get; }
        void RegisterController(WebApiModule module);
    }

    /// <summary>The /api/navigate routes: web views ask for native screens.</summary>
    public interface INavigationController : IMobileController
    {
    }

    /// <summary>The item routes the embedded web views read their data from.</summary>
    public interface IItemsController : IMobileController
    {
    }
}

namespace VelbeRa.Fennofen.Core.MobileApi.Controllers
{
    using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;

    public abstract class BaseMobileController : WebApiController, IMobileController
    {
        public abstract string BaseRoute { get; }

        /// <summary>Puts this controller into the module; by default one instance serves every request.</summary>
        public virtual void RegisterController(WebApiModule module) => module.RegisterController(GetType(), () => this);
    }
}

namespace VelbeRa.Fennofen.Core.MobileApi.Models
{
    public class NavigateResponse
    {
        public string Data { get; set; }
    }

    public enum CollectionSettingsCommandType
    {
        None,
        ResetSettings,
        SetNewSettings
    }

    /// <summary>Texts and state the web page shows.</summary>
    public class ResourceDataResponse
    {
        public string SearchPlaceholder { get; set; }
        public string NoSearchResultMessage { get; set; }
        public bool IsConnectionAvailable { get; set; }
    }
}

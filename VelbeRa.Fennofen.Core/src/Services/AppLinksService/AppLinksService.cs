using System;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using Xamarin.Essentials;

namespace VelbeRa.Fennofen.Core.Services.AppLinksService
{
    /// <summary>
    /// Holds the one app link being handled, as it came, and its action until the action clears it.
    /// A link "velbera://host/{domain}/{route}/{id}" becomes the installation's web address when
    /// its action runs (the scheme of the profile signed in then for its own server, https
    /// otherwise) and is typed by its route:
    /// item/{id}, workspace/{id}, …/collection/{listId}, profile (a sign-in link carrying its
    /// one-time token), login, or a bare dashboard (kept, but nothing runs for it).
    /// </summary>
    public class AppLinksService : IAppLinksService
    {
        public const string Scheme = "velbera";

        private readonly IProfileService _profileService;
        private IAppLinkAction _appLinkAction;
        private Uri _link;

        public AppLinksService(IProfileService profileService)
        {
            _profileService = profileService;
        }

        public IAppLink CurrentAppLink { get; private set; }

        /// <summary>Parses the link into CurrentAppLink; a link that names nothing the app can open is refused (InvalidAppLink).</summary>
        public void InitializeAppLink(Uri uri)
        {
            ClearCurrentAppLink();
            CurrentAppLink = Parse(uri) ?? throw new FennofenException(AppResources.InvalidAppLink);
            _link = uri;
        }

        public bool AppLinkIsInitialized() => CurrentAppLink != null;

        public bool AppLinkAndActionAreInitialized() => CurrentAppLink != null && _appLinkAction != null;

        public void SetAppLinkAction(IAppLinkAction appLinkAction) => _appLinkAction = appLinkAction;

        public Task ExecuteAppLinkAction() => UseSignedInScheme()?.ExecuteAppLink() ?? Task.CompletedTask;

        public Task ProceedWithExecutingAppLinkAction() => UseSignedInScheme()?.ProceedExecutingAppLinkAction() ?? Task.CompletedTask;

        public void ClearCurrentAppLink()
        {
            CurrentAppLink = null;
            _appLinkAction = null;
            _link = null;
        }

        public Task NavigateToExternalBrowser(string url) => Browser.OpenAsync(url, BrowserLaunchMode.External);

        /// <summary>The link read again from how it came, so its web scheme is the current profile's; the action to run.</summary>
        private IAppLinkAction UseSignedInScheme()
        {
            if (_appLinkAction != null)
            {
                CurrentAppLink = Parse(_link);
            }

            return _appLinkAction;
        }

        private IAppLink Parse(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || string.IsNullOrEmpty(uri.Host))
            {
                return null;
            }

            if (uri.Scheme.EqualsIgnoreCase(Scheme))
            {
                uri = new UriBuilder(uri) { Scheme = WebScheme(uri), Port = uri.IsDefaultPort ? -1 : uri.Port }.Uri;
            }
            else if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            {
                return null;
            }

            var segments = uri.Segments.Select(s => s.Trim('/')).Where(s => s.Length > 0).ToList();
            int IndexOf(string route) => segments.FindIndex(s => s.EqualsIgnoreCase(route.Trim('/')));
            // The id must be the last segment, right after its route.
            string IdAfter(string route) => IndexOf(route) >= 0 && IndexOf(route) == segments.Count - 2 ? segments.Last() : null;

            if (IndexOf(AppLinkRoutes.Profile) >= 0)
            {
                return new AppLink(uri, AppLinkActionType.Profile);
            }

            if (IndexOf(AppLinkRoutes.Login) >= 0)
            {
                return new AppLink(uri, AppLinkActionType.RedirectToLoginScreen);
            }

            var listId = IdAfter(AppLinkRoutes.Collection);
            if (listId != null)
            {
                return listId.IsListId() || listId.IsSmartListId() ? new AppLinkWithId(uri, AppLinkActionType.Collection) : null;
            }

            foreach (var (route, type) in new[] { (AppLinkRoutes.Item, AppLinkActionType.Item), (AppLinkRoutes.Workspace, AppLinkActionType.Workspace) })
            {
                var id = IdAfter(route);
                if (id != null)
                {
                    return int.TryParse(id, out var number) && number > 0 ? new AppLinkWithId(uri, type) : null;
                }
            }

            return segments.Count > 0 && segments.Last().EqualsIgnoreCase(AppLinkRoutes.Dashboard.Trim('/')) ? new AppLink(uri) : null;
        }

        /// <summary>The scheme of the current profile's server when the link is for it; https otherwise.</summary>
        private string WebScheme(Uri link)
        {
            var apiUrl = _profileService?.CurrentProfile?.ApiInfo?.ApiUrl;
            return Uri.TryCreate(apiUrl ?? string.Empty, UriKind.Absolute, out var server) && server.Authority.EqualsIgnoreCase(link.Authority)
                ? server.Scheme
                : Uri.UriSchemeHttps;
        }
    }
}

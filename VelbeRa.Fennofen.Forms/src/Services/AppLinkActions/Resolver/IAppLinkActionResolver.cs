using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions.Resolver
{
    /// <summary>Maps an incoming app link to the action that carries it out.</summary>
    public interface IAppLinkActionResolver
    {
        IAppLinkAction ResolveAppLinkAction(IAppLink appLinkEntry);
    }
}

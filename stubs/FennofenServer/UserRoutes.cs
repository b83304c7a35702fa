// Part of the Fennofen server stand-in: the signed-in user's info, setup (home page, workspaces menu) and features.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class UserRoutes
    {
        public static void Map(WebApplication app, ServerData data)
        {
            app.MapGet(ServerHost.Api + "/user", (HttpRequest request) =>
                data.Authenticate(request) is ServerUser user ? ServerHost.Dto(user.ToDto()) : ServerHost.Unauthorized());

            app.MapGet(ServerHost.Api + "/user/setup", (HttpRequest request) =>
            {
                if (!(data.Authenticate(request) is ServerUser user))
                {
                    return ServerHost.Unauthorized();
                }

                var menu = new NavigationMenuModel
                {
                    Groups = data.Workspaces.Select(w => new NavigationMenuGroup
                    {
                        Label = w.Label,
                        Workspace = new WorkspaceDTO { Id = w.Id, Label = w.Label, Code = w.Code, IsCoverPageVisible = w.IsCoverPageVisible },
                        Children = w.Lists.ToArray()
                    }).ToList()
                };
                return ServerHost.Dto(new SimpleUserSetupModel
                {
                    HomepageListId = user.HomepageListId,
                    HomePageType = user.HomePageType,
                    Menu = menu,
                    Culture = user.LocaleCode,
                    LocaleCode = user.LocaleCode,
                    TimeZoneIanaId = user.TimeZoneIanaId,
                    InactiveSessionDuration = user.InactiveSessionDuration,
                    AllWorkspacesAreLoaded = true,
                    NumberOfAvailableWorkspaces = data.Workspaces.Count
                });
            });

            app.MapGet(ServerHost.Api + "/features", (HttpRequest request) =>
                data.Authenticate(request) == null ? ServerHost.Unauthorized() : ServerHost.Dto(data.FeaturesList()));
        }
    }
}

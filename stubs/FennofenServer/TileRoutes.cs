// Part of the Fennofen server stand-in: bookmarks, shortcuts and the welcome, workspace cover and dashboard grids
// (a grid not stored yet is made from the bookmarks and shortcuts it shows).
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class TileRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            var api = ServerHost.Api;
            app.MapGet(api + "/bookmarks", (HttpRequest request, int? workspaceId) => data.Auth(request, content, () =>
                ServerHost.Dto(content.Bookmarks.Where(b => workspaceId == null || b.WorkspaceId == workspaceId).Select(b => new BookmarkDTO
                {
                    Id = b.Id, Title = b.Title, ResourceType = b.ResourceType, ResourceId = b.ResourceId.ToString(), WorkspaceId = b.WorkspaceId,
                    WorkspaceScreenLabel = data.Workspaces.FirstOrDefault(w => w.Id == b.WorkspaceId)?.Label
                }).ToList())));

            app.MapGet(api + "/shortcuts", (HttpRequest request, int? workspaceId) => data.Auth(request, content, () =>
                ServerHost.Dto(content.Shortcuts.Where(s => workspaceId == null || s.WorkspaceId == workspaceId).ToList())));

            app.MapGet(api + "/grids/welcome", (HttpRequest request) => data.Auth(request, content, () => Grid(content, GridType.WelcomePage, null)));
            app.MapGet(api + "/grids/dashboard", (HttpRequest request) => data.Auth(request, content, () => Grid(content, GridType.DashboardCoverPage, null)));
            app.MapGet(api + "/grids/workspace/{id:int}", (HttpRequest request, int id) => data.Auth(request, content, () =>
                data.Workspaces.Any(w => w.Id == id) ? Grid(content, GridType.WorkspaceCoverPage, id) : ContentRoutes.NotFound("The workspace")));
        }

        private static IResult Grid(ContentData content, GridType type, int? workspaceId)
        {
            var grid = content.Grids.FirstOrDefault(g => g.GridType == type && g.WorkspaceId == workspaceId);
            if (grid == null)
            {
                grid = new ServerGrid
                {
                    GridType = type, WorkspaceId = workspaceId, GridId = content.NextId(),
                    BookmarkIds = content.Bookmarks.Where(b => workspaceId == null || b.WorkspaceId == workspaceId).Select(b => b.Id).ToList(),
                    ShortcutIds = content.Shortcuts.Where(s => workspaceId == null || s.WorkspaceId == workspaceId).Select(s => s.Id).ToList()
                };
                content.Grids.Add(grid);
            }

            var tiles = grid.BookmarkIds.Select(id => (GridTileDTO)new BookmarkGridTileDTO { TileId = id, BookmarkId = id, Type = GridTileType.BookmarkGridTile })
                .Concat(grid.ShortcutIds.Select(id => new ShortcutGridTileDTO { TileId = id, Type = GridTileType.ShortcutGridTile }));
            return ServerHost.Dto(new DashboardCoverPageGridDTO { GridId = grid.GridId, GridType = type, PersonId = 1, Tiles = tiles.ToList() });
        }
    }
}

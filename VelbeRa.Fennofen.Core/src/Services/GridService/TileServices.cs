/*
 * Reads three kinds of page data from the server through ItemStore.Rest. GridService turns grid
 * responses into page models, and BookmarkService maps bookmark DTOs to models. ShortcutService
 * keeps the raw shortcut list and turns each entry's JSON data into a typed object chosen by its
 * kind. None of them writes to the device's database. Only ShortcutService keeps state between
 * calls: the last list it fetched, which GetShortcutsByWorkspaceId also reads.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.GridModels;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.GridService
{
    /// <summary>The grids of the welcome, workspace cover and dashboard pages; the server makes one on first request.</summary>
    public class GridService : IGridService
    {
        private readonly ItemStore _store;

        public GridService(ItemStore store)
        {
            _store = store;
        }

        public async Task<WelcomePageGrid> GetOrCreateWelcomePageGrid() =>
            WelcomePageGrid.FromDto(await _store.Rest.Get<DashboardCoverPageGridDTO>("grids/welcome").ConfigureAwait(false));

        public async Task<WorkspaceCoverPageGrid> GetOrCreateWorkspaceCoverPageGrid(int workspaceId)
        {
            // The workspace grid is read as a dashboard grid and then copied into a
            // WorkspaceCoverPageGrid that also records the requested workspace id.
            var grid = DashboardCoverPageGrid.FromDto(await _store.Rest.Get<DashboardCoverPageGridDTO>($"grids/workspace/{workspaceId}").ConfigureAwait(false));
            // Only GridId, GridType and Tiles carry over; any other field of the dashboard grid is
            // dropped.
            return new WorkspaceCoverPageGrid { GridId = grid.GridId, GridType = grid.GridType, Tiles = grid.Tiles, WorkspaceId = workspaceId };
        }

        public async Task<DashboardCoverPageGrid> GetOrCreateDashboardCoverPageGrid() =>
            DashboardCoverPageGrid.FromDto(await _store.Rest.Get<DashboardCoverPageGridDTO>("grids/dashboard").ConfigureAwait(false));
    }
}

namespace VelbeRa.Fennofen.Core.Services.BookmarkService
{
    public class BookmarkService : IBookmarkService
    {
        private readonly ItemStore _store;

        public BookmarkService(ItemStore store)
        {
            _store = store;
        }

        public Task<List<Bookmark>> GetBookmarks() => Get("bookmarks");

        /// <summary>
        /// Both calls go through Get; the workspace filter is only a query parameter.
        /// </summary>
        public Task<List<Bookmark>> GetBookmarksByWorkspaceId(int workspaceId) => Get($"bookmarks?workspaceId={workspaceId}");

        /// <summary>
        /// ResourceId arrives as text and is parsed with invariant culture. A missing or
        /// non-numeric value, such as "abc", becomes 0 instead of failing the whole list.
        /// </summary>
        private async Task<List<Bookmark>> Get(string path) => (await _store.Rest.Get<List<BookmarkDTO>>(path).ConfigureAwait(false)).Select(b => new Bookmark
        {
            Id = b.Id, Title = b.Title, ResourceType = b.ResourceType, WorkspaceId = b.WorkspaceId, WorkspaceScreenLabel = b.WorkspaceScreenLabel,
            ResourceId = int.TryParse(b.ResourceId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0
        }).ToList();
    }
}

namespace VelbeRa.Fennofen.Core.Services.ShortcutService
{
    using VelbeRa.Fennofen.Core.Models.Shortcut;

    /// <summary>Shortcut tiles: what each opens becomes its typed data (OpenItemShortcut, ActionButtonShortcut, ...); kept until refreshed.</summary>
    public class ShortcutService : IShortcutService
    {
        private readonly ItemStore _store;
        /// <summary>
        /// Null until the first call. GetShortcutsByWorkspaceId reads workspace ids from here,
        /// because the Shortcut model does not carry them.
        /// </summary>
        private List<ShortcutDto> _shortcuts;

        public ShortcutService(ItemStore store)
        {
            _store = store;
        }

        public async Task<List<Shortcut>> GetShortcuts(bool refresh)
        {
            // The list is fetched on refresh or on first use; otherwise the cached list is reused
            // for every workspace.
            if (refresh || _shortcuts == null)
            {
                _shortcuts = await _store.Rest.Get<List<ShortcutDto>>("shortcuts").ConfigureAwait(false);
            }

            // Entries whose kind Data does not know get null data and are dropped here.
            return _shortcuts.Select(ToShortcut).Where(s => s.Data != null).ToList();
        }

        public async Task<List<Shortcut>> GetShortcutsByWorkspaceId(int workspaceId, bool refresh) =>
            (await GetShortcuts(refresh).ConfigureAwait(false)).Where(s => _shortcuts.First(d => d.Id == s.Id).WorkspaceId == workspaceId).ToList();

        /// <summary>
        /// Missing data becomes an empty object, so ToObject gives an instance with default values
        /// instead of failing.
        /// </summary>
        private static Shortcut ToShortcut(ShortcutDto dto) => new Shortcut { Id = dto.Id, Title = dto.Title, Data = Data(dto.Kind, dto.Data ?? new JObject()) };

        private static object Data(string kind, JObject data)
        {
            // Kinds compare exactly, case included; any other kind gives null.
            switch (kind)
            {
                case "OpenItem": return data.ToObject<OpenItemShortcut>();
                case "OpenWorkspace": return data.ToObject<OpenWorkspaceShortcut>();
                case "OpenList": return data.ToObject<OpenListShortcut>();
                case "OpenCollection": return data.ToObject<OpenCollectionShortcut>();
                case "CreateItem": return data.ToObject<CreateItemShortcut>();
                case "CreateChild": return data.ToObject<CreateChildShortcut>();
                case "ActionButton": return data.ToObject<ActionButtonShortcut>();
                case "DownloadAttachment": return data.ToObject<DownloadAttachmentShortcut>();
                case "ExternalLink": return data.ToObject<ExternalShortcutLink>();
                default: return null;
            }
        }

        /// <summary>
        /// The wire shape of one entry. Data stays raw JSON until the kind picks its type.
        /// </summary>
        private class ShortcutDto
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public string Kind { get; set; }
            public int? WorkspaceId { get; set; }
            public JObject Data { get; set; }
        }
    }
}

// Part of the Fennofen server stand-in: global search. A search makes a smart list of the items whose fields hold
// the text; its items are read page by page.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FennofenServer
{
    public static class SearchRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            app.MapPost(ServerHost.Api + "/search", (HttpRequest request, string searchText) => data.Auth(request, content, () =>
            {
                var id = content.NextId();
                content.SearchLists[id] = searchText ?? string.Empty;
                return ServerHost.Dto(new SearchListDto { SmartListId = id, Url = $"smartlists/{id}/items" });
            }));

            app.MapGet(ServerHost.Api + "/smartlists/{id:int}/items", (HttpRequest request, int id, int? page, int? pageSize) => data.Auth(request, content, () =>
                content.SearchLists.TryGetValue(id, out var text)
                    ? ServerHost.Dto(ContentData.Page(content.Items.Where(i => content.Matches(i, text)).OrderBy(i => i.Title).ToList(), page ?? 1, pageSize ?? 20))
                    : ContentRoutes.NotFound("The smart list")));
        }
    }

    public class SearchListDto
    {
        public int SmartListId { get; set; }
        public string Url { get; set; }
    }
}

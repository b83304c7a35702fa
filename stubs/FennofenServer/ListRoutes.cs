// Part of the Fennofen server stand-in: list definitions, the navigation menu, a workspace's lists, create-item
// fields, the filter and sorting per list, a list's items (filtered, searched, sorted, paged) and list scripts (run here on
// the scripting part's runner for each item of the list).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Mobile.Scripting;

namespace FennofenServer
{
    public static class ListRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            var api = ServerHost.Api;
            app.MapGet(api + "/lists/{id:int}", (HttpRequest request, int id) => data.Auth(request, content, () =>
                content.List(id) is ServerList list ? ServerHost.Dto(list.ToDto(content)) : ContentRoutes.NotFound("The list")));

            app.MapGet(api + "/navigation", (HttpRequest request, string search, int? limit) => data.Auth(request, content, () =>
            {
                var groups = data.Workspaces.Select(w => new NavigationMenuGroup
                {
                    Label = w.Label,
                    Workspace = new WorkspaceDTO { Id = w.Id, Label = w.Label, Code = w.Code, IsCoverPageVisible = w.IsCoverPageVisible },
                    Children = w.Lists.Where(l => Contains(w.Label, search) || Contains(l.Label, search)).ToArray()
                }).Where(g => g.Children.Length > 0 || Contains(g.Label, search));
                return ServerHost.Dto(new NavigationMenuModel { Groups = groups.Take(limit > 0 ? limit.Value : int.MaxValue).ToList() });
            }));

            app.MapGet(api + "/workspaces/{id:int}/lists", (HttpRequest request, int id, int? limit, int? offset, string filter, bool? includeSmartLists) =>
                data.Auth(request, content, () =>
                {
                    var workspace = data.Workspaces.FirstOrDefault(w => w.Id == id);
                    return workspace == null
                        ? ContentRoutes.NotFound("The workspace")
                        : ServerHost.Dto(workspace.Lists.Where(l => Contains(l.Label, filter) && (includeSmartLists == true || !l.IsSmartlist))
                            .Skip(offset ?? 0).Take(limit > 0 ? limit.Value : int.MaxValue).Select(l => new NavigationMenuItem { ListId = l.ListId, Label = l.Label, IsSmartlist = l.IsSmartlist }).ToList());
                }));

            app.MapGet(api + "/lists/{id:int}/create-item", (HttpRequest request, int id, int? parentItemId) => data.Auth(request, content, () =>
            {
                var list = content.List(id);
                if (list == null || !list.CanCreateItem)
                {
                    return list == null ? ContentRoutes.NotFound("The list") : ServerHost.Error(StatusCodes.Status403Forbidden, "Items cannot be created in this list.");
                }

                return ServerHost.Dto(new CreateItemModel { ListId = id, ListName = list.Label, Properties = list.Fields.Where(f => list.CreateFields.Contains(f.PropertyId)).ToList() });
            }));

            app.MapGet(api + "/lists/{id:int}/filter", (HttpRequest request, int id) => data.Auth(request, content, () => Filter(content, id)));

            app.MapPost(api + "/lists/{id:int}/filter", async (HttpRequest request, int id) =>
            {
                var filter = await request.ReadDto<FilterDTO>() ?? new FilterDTO();
                return data.Auth(request, content, () =>
                {
                    filter.Criterias = (filter.Criterias ?? new List<Criteria>()).Where(HasValue).ToList();
                    var unknown = filter.Criterias.FirstOrDefault(c => content.List(id)?.Fields.Any(f => f.PropertyId == c.PropertyId) != true);
                    if (unknown != null)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, $"The list cannot be filtered by {unknown.PropertyId}.");
                    }

                    content.Filters[id] = filter;
                    return Filter(content, id);
                });
            });

            app.MapGet(api + "/lists/{id:int}/sorting", (HttpRequest request, int id) => data.Auth(request, content, () => Sorting(content, id)));

            app.MapPost(api + "/lists/{id:int}/sorting", async (HttpRequest request, int id) =>
            {
                var fields = await request.ReadDto<List<SortField>>() ?? new List<SortField>();
                return data.Auth(request, content, () =>
                {
                    var list = content.List(id);
                    var unknown = fields.FirstOrDefault(f => list?.Fields.Any(p => p.PropertyId == f.FieldId) != true);
                    if (unknown != null)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, $"The list cannot be sorted by {unknown.FieldId}.");
                    }

                    content.Sortings[id] = fields;
                    return Sorting(content, id);
                });
            });

            // The list's items through the user's filter and sorting (else the list's own), searched and paged.
            app.MapGet(api + "/lists/{id:int}/items", (HttpRequest request, int id, int? page, int? pageSize, string search) => data.Auth(request, content, () =>
            {
                var list = content.List(id);
                if (list == null)
                {
                    return ContentRoutes.NotFound("The list");
                }

                content.Filters.TryGetValue(id, out var filter);
                var items = content.Items.Where(i => i.ListId == id && content.Matches(i, filter) && content.Matches(i, search));
                var sorted = content.Sort(items, content.Sortings.TryGetValue(id, out var sorting) && sorting.Count > 0 ? sorting : list.DefaultSorting).ToList();
                return ServerHost.Dto(ContentData.Page(sorted, page ?? 1, pageSize ?? 20));
            }));

            app.MapGet(api + "/lists/{id:int}/scripts/{scriptId:int}/parameters", (HttpRequest request, int id, int scriptId) => data.Auth(request, content, () =>
                content.List(id)?.Scripts.FirstOrDefault(s => s.ListScriptId == scriptId) is ServerScript script
                    ? ServerHost.Dto(new ScriptParameterResponse { Title = script.Title, Parameters = script.Parameters })
                    : ContentRoutes.NotFound("The script")));

            // Runs the list's script for each of its items with the parameters, saves the fields each run returns and pushes the changed items.
            app.MapPost(api + "/lists/{id:int}/scripts/{scriptId:int}/execute", async (HttpRequest request, int id, int scriptId) =>
            {
                var body = await request.ReadDto<ExecuteScriptRequest>() ?? new ExecuteScriptRequest();
                var changed = new List<int>();
                var answer = data.Auth(request, content, () =>
                {
                    var list = content.List(id);
                    if (list?.Scripts.Any(s => s.ListScriptId == scriptId) != true)
                    {
                        return ContentRoutes.NotFound("The script");
                    }

                    var runner = new ScriptRunner { ScriptStorage = new ListScriptStorage(list) };
                    foreach (var item in content.Items.Where(i => i.ListId == id).ToList())
                    {
                        var context = new ScriptContext { ListId = id };
                        context.ScriptParameters.SetParameter("Item", item).SetParameter("listScriptId", scriptId);
                        body.Parameters.ForEach(p => context.ScriptParameters.SetParameter(p.ParameterId, p.Value is JToken token ? token.ToObject<object>() : p.Value));
                        var run = runner.RunScript(context);
                        var fields = (run.Result as IDictionary<string, object> ?? new Dictionary<string, object>()).Select(f => new ItemPropertyDTO
                        {
                            PropertyId = f.Key, Value = f.Value,
                            ValueId = item.Properties.FirstOrDefault(p => p.PropertyId == f.Key)?.Type == ItemFieldTypeDTO.SingleSelect ? Convert.ToInt32(f.Value) : (int?)null,
                            SelectedValueIds = f.Value is IEnumerable<object> many && !(f.Value is string) ? many.Select(Convert.ToInt32).ToList() : null
                        }).ToList();
                        var error = run.HasError ? run.Error.Message : content.Update(item, fields);
                        if (error != null)
                        {
                            return ServerHost.Error(StatusCodes.Status400BadRequest, error);
                        }

                        if (fields.Count > 0)
                        {
                            changed.Add(item.Id);
                        }
                    }

                    return ServerHost.Dto(new ExecuteScriptResponse { Message = $"{changed.Count} items changed." });
                });
                foreach (var itemId in changed)
                {
                    await SyncRoutes.Push(request.HttpContext.RequestServices, new FeedbackMessageDto
                    {
                        ItemId = itemId, Data = Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "UpdateItem", ItemId = itemId })
                    });
                }

                return answer;
            });

            // The sources the device's script runner runs, one per list.
            app.MapGet(api + "/scripts", (HttpRequest request) => data.Auth(request, content, () =>
                ServerHost.Dto(content.Lists.Where(l => !string.IsNullOrEmpty(l.ScriptSource))
                    .Select(l => new ScriptSourceDto { ListId = l.Id, Name = l.Label, Source = l.ScriptSource }).ToList())));
        }

        private static bool Contains(string text, string search) =>
            string.IsNullOrWhiteSpace(search) || (text ?? string.Empty).IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// The list's filter: every filterable field (columns and selections) as a criterion with
        /// the user's value, and how many items pass.
        /// </summary>
        private static IResult Filter(ContentData content, int id)
        {
            var list = content.List(id);
            if (list == null)
            {
                return ContentRoutes.NotFound("The list");
            }

            content.Filters.TryGetValue(id, out var filter);
            var criteria = list.Fields.Where(f => list.Columns.Any(c => c.FieldCode == f.PropertyId) || f.PickerId != null).Select(f =>
            {
                var criterion = filter?.Criterias.FirstOrDefault(c => c.PropertyId == f.PropertyId);
                var field = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemPropertyDTO>(Newtonsoft.Json.JsonConvert.SerializeObject(f));
                field.IsReadOnly = field.IsRequired = false;
                field.Value = criterion?.Value;
                field.ValueId = criterion?.ValueId;
                field.SelectedValueIds = criterion?.SelectedValueIds ?? new List<int>();
                return field;
            }).ToList();
            return ServerHost.Dto(new FilterResponse
            {
                CurrentPage = 1, ItemsPerPage = 20, Criterias = criteria, HasFilteringCriteria = filter?.Criterias.Count > 0,
                TotalNumberOfItems = content.Items.Count(i => i.ListId == id && content.Matches(i, filter))
            });
        }

        private static bool HasValue(Criteria c) =>
            c.ValueId.HasValue || c.SelectedValueIds?.Count > 0 || !string.IsNullOrWhiteSpace(c.Value?.ToString());

        /// <summary>The user's sorting (else the list's own) and the list's own, each field with the columns it can sort by.</summary>
        private static IResult Sorting(ContentData content, int id)
        {
            var list = content.List(id);
            if (list == null)
            {
                return ContentRoutes.NotFound("The list");
            }

            Func<List<SortField>, List<SortingField>> withColumns = fields => fields.Select(f => new SortingField
            {
                ListId = "list" + id, FieldId = f.FieldId, Ascending = f.Ascending, Sequence = f.Sequence, Columns = list.Columns
            }).ToList();
            var chosen = content.Sortings.TryGetValue(id, out var s) && s.Count > 0 ? s : list.DefaultSorting;
            return ServerHost.Dto(new SortingDto { SortFields = withColumns(chosen), OriginalSortFields = withColumns(list.DefaultSorting) });
        }
    }

    public class SortingDto
    {
        public List<SortingField> SortFields { get; set; }
        public List<SortingField> OriginalSortFields { get; set; }
    }

    public class SortingField : SortField
    {
        public string ListId { get; set; }
        public List<ColumnDTO> Columns { get; set; }
    }

    /// <summary>A list's filter with its criteria as whole fields (label, type, picker), so the app can show them.</summary>
    public class FilterResponse
    {
        public int CurrentPage { get; set; }
        public int ItemsPerPage { get; set; }
        public int TotalNumberOfItems { get; set; }
        public bool HasFilteringCriteria { get; set; }
        public List<ItemPropertyDTO> Criterias { get; set; }
    }

    /// <summary>The list's own script for the runner.</summary>
    public class ListScriptStorage : IScriptStorage
    {
        private readonly ServerList _list;

        public ListScriptStorage(ServerList list) => _list = list;

        public System.Threading.Tasks.Task Init() => System.Threading.Tasks.Task.CompletedTask;

        public ScriptSource GetScript(int listId) => string.IsNullOrEmpty(_list.ScriptSource) ? null : new ScriptSource { ListId = listId, Source = _list.ScriptSource };
    }

    public class ScriptSourceDto
    {
        public int ListId { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
    }
}

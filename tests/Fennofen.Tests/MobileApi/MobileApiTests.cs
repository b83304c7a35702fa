/*
 * Tests the mobile web API's ItemsController and the AppLinksService without the app running.
 * Double<T> makes interface stubs that route every call by method name to a lambda, so a test
 * answers only the members the code calls and any other call throws NotSupportedException. Get
 * serves the controller from a real MobileWebServer on a free loopback port, over stubbed services
 * holding four items and one list, and returns the status and JSON of a single GET. The link tests
 * feed URIs and check the parsed type, id and web address, and when a registered action is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using LocalizationResources;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.MobileApi.Controllers;
using VelbeRa.Fennofen.Core.MobileApi.WebServer;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.MobileApi
{
    /// <summary>A test double of a service interface: each call goes to the handler by method name.</summary>
    public class Double<T> : DispatchProxy
    {
        /// <summary>
        /// Set by Of right after the proxy is created; every interface call goes through it.
        /// </summary>
        private Func<string, object[], object> _handler;

        public static T Of(Func<string, object[], object> handler)
        {
            // Create returns an object that implements T and derives from Double<T>, so the cast
            // through object can reach the handler field.
            var proxy = Create<T, Double<T>>();
            ((Double<T>)(object)proxy)._handler = handler;
            return proxy;
        }

        /// <summary>
        /// Property getters arrive under their accessor names, such as get_CurrentProfile. The
        /// handler's result must have the interface method's return type, for example
        /// Task&lt;List&lt;Item&gt;&gt;.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => _handler(method.Name, args);
    }

    public class ItemsControllerTests
    {
        /// <summary>
        /// Local ids 1 to 4 map to server ids 101 to 104, all in list 12. The first property holds
        /// the title, which SearchLocally and Titles rely on. f9 is in no column, so it must never
        /// show among a card's fields.
        /// </summary>
        private static Item NewItem(int id, string title, object prio, string place) => new Item
        {
            Id = id, ServerId = 100 + id, ListId = 12,
            Properties = new List<ItemProperty>
            {
                new ItemProperty { PropertyId = "sf2", Value = title },
                new ItemProperty { PropertyId = "f3", ScreenLabel = "Priority", Value = prio },
                new ItemProperty { PropertyId = "f4", ScreenLabel = "Place", Value = place },
                new ItemProperty { PropertyId = "f9", ScreenLabel = "Hidden by columns", Value = "x" }
            }
        };

        /// <summary>
        /// Priorities mix the strings "9" and "10", a long 2 and null, and places mix cases and an
        /// empty string; the expected orders in the sorting theory come from these values.
        /// </summary>
        private static readonly List<Item> Items = new List<Item>
        {
            NewItem(1, "Pump", "9", "b"), NewItem(2, "Valve", "10", "A"), NewItem(3, "Tank", 2L, "c"), NewItem(4, "Pipe", null, "")
        };

        /// <summary>
        /// Columns give the card fields in the order f4 then f3, under the column labels, not the
        /// properties' ScreenLabel.
        /// </summary>
        private static readonly ListEntity List = new ListEntity
        {
            Id = "list12", ServerListId = 12, Label = "Assets",
            Columns = new List<ColumnDTO> { new ColumnDTO { FieldCode = "f4", Label = "Where" }, new ColumnDTO { FieldCode = "f3", Label = "Prio" } }
        };

        /// <summary>
        /// Optional arguments decide what the list service returns; an empty SortingModel or
        /// FilterModel stands in when one is not given.
        /// </summary>
        private static async Task<(HttpStatusCode Status, JToken Json)> Get(string path, SortingModel sorting = null, FilterModel filter = null,
            List<(string Search, FilterModel Filter)> searches = null)
        {
            // GetListItems hands out a new list on each call, so ordering or filtering in the
            // controller leaves the shared Items untouched.
            var itemService = Double<IItemService>.Of((name, args) => name switch
            {
                nameof(IItemService.GetListItems) => Task.FromResult(Items.ToList()),
                nameof(IItemService.GetById) => Task.FromResult(Items.FirstOrDefault(i => i.Id == (int)args[0])),
                nameof(IItemService.SearchAndFilterItemsLocally) => SearchLocally(args, searches),
                _ => throw new NotSupportedException(name)
            });
            // Only "list12" is known; for any other id the stub answers null, which the not-found
            // theory checks.
            var listService = Double<IListService>.Of((name, args) => name switch
            {
                nameof(IListService.GetListById) => Task.FromResult((string)args[0] == "list12" ? List : null),
                nameof(IListService.GetFilter) => Task.FromResult(filter ?? new FilterModel()),
                nameof(IListService.GetSorting) => Task.FromResult(sorting ?? new SortingModel()),
                _ => throw new NotSupportedException(name)
            });

            // Port 0 makes the system choose a free port; the listener is stopped at once so the
            // web server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new MobileWebServer(port, new ItemsController(itemService, listService, null)))
            using (var client = new HttpClient())
            {
                // Init and Start both run before server.Url is used.
                server.Init();
                server.Start();
                var response = await client.GetAsync(server.Url + path);
                var body = await response.Content.ReadAsStringAsync();
                // JSON is parsed only for a success status, so a 404 gives null and callers read
                // it through ?. indexing.
                return (response.StatusCode, response.IsSuccessStatusCode ? JToken.Parse(body) : null);
            }
        }

        /// <summary>
        /// Records the search text and filter, then keeps the items whose title contains the text,
        /// case-sensitively; the filter is never applied. For "a" that keeps Valve and Tank.
        /// </summary>
        private static Task<List<Item>> SearchLocally(object[] args, List<(string, FilterModel)> searches)
        {
            searches?.Add(((string)args[1], (FilterModel)args[2]));
            return Task.FromResult(((List<Item>)args[0]).Where(i => i.Properties[0].Value.ToString().Contains((string)args[1])).ToList());
        }

        /// <summary>
        /// Joins the titles of a page's cards in the order they were answered.
        /// </summary>
        private static string Titles(JToken page) => string.Join(",", page["Items"].Select(i => (string)i["Title"]));

        [Fact]
        public async Task The_list_route_answers_a_page_of_cards_with_the_columns_fields()
        {
            // With no chosen sorting the list's original f3 descending applies: Valve (10), Pump
            // (9), Tank (2), Pipe (null); page 2 of size 1 is therefore Pump.
            var sorting = new SortingModel { OriginalSortFields = { new SortModel { FieldId = "f3", Ascending = false } } };
            var (status, page) = await Get("/api/items/list/list12?page=2&pageSize=1&fromServer=true", sorting);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Assets", (string)page["ListName"]);
            // Four items at one per page leave more after page 2, so HasMore is true.
            Assert.Equal((2, 4, true), ((int)page["Page"], (int)page["TotalCount"], (bool)page["HasMore"]));
            Assert.Equal("Pump", Titles(page));
            var pump = page["Items"][0];
            Assert.Equal((1, 101), ((int)pump["LocalId"], (int)pump["ServerId"]));
            // Fields follow the columns' order and labels, and f9 is left out.
            Assert.Equal(new[] { "Where=b", "Prio=9" }, pump["Fields"].Select(f => $"{f["Label"]}={f["Value"]}"));
        }

        /// <summary>
        /// Cases: f3 ascending compares numbers, 2, 9, 10, null last; with no chosen sort the
        /// original f4 gives A, b, c, empty last; chosen f4 descending wins over the original f3
        /// and still puts the empty place last.
        /// </summary>
        [Theory]
        [InlineData("f3", true, null, "Tank,Pump,Valve,Pipe")]
        [InlineData(null, true, "f4", "Valve,Pump,Tank,Pipe")]
        [InlineData("f4", false, "f3", "Tank,Pump,Valve,Pipe")]
        public async Task Cards_follow_the_chosen_sorting_else_the_lists_own_with_empty_values_last(string field, bool ascending, string originalField, string expected)
        {
            var sorting = new SortingModel();
            if (field != null) sorting.SortFields.Add(new SortModel { FieldId = field, Ascending = ascending });
            if (originalField != null) sorting.OriginalSortFields.Add(new SortModel { FieldId = originalField, Ascending = true });

            var (_, page) = await Get("/api/items/list/list12", sorting);

            Assert.Equal(expected, Titles(page));
        }

        [Fact]
        public async Task The_search_text_and_the_lists_filter_narrow_the_cards()
        {
            // The stub applies no filter, so the cards show only the search; the filter's effect
            // is its flag and the fact that it is passed on.
            var filter = new FilterModel { HasFilteringCriteria = true, Criteria = { new ItemProperty { PropertyId = "f4", Value = "b" } } };
            var searches = new List<(string, FilterModel)>();

            var (_, page) = await Get("/api/items/list/list12?search=a", filter: filter, searches: searches);

            // The controller passes the query's search text and the list's filter to the local
            // search in one call.
            Assert.Equal(("a", filter), searches.Single());
            Assert.Equal("Valve,Tank", Titles(page));
            // Set because the list's filter has criteria, although the stub applied none.
            Assert.True((bool)page["IsFiltered"]);
        }

        [Theory]
        [InlineData("/api/items/item/3", HttpStatusCode.OK, "Tank")]
        [InlineData("/api/items/item/99", HttpStatusCode.NotFound, null)]
        [InlineData("/api/items/list/list77", HttpStatusCode.NotFound, null)]
        public async Task One_card_is_answered_and_unknown_items_or_lists_are_not_found(string path, HttpStatusCode expected, string title)
        {
            var (status, card) = await Get(path);

            Assert.Equal(expected, status);
            Assert.Equal(title, (string)card?["Title"]);
        }
    }

    public class AppLinksServiceTests
    {
        private static AppLinksService NewService() => new AppLinksService(Double<IProfileService>.Of((name, args) => name == "get_CurrentProfile"
            ? new Profile { ApiInfo = new ApiInfo { ApiUrl = "http://127.0.0.1:5080/" } }
            : throw new NotSupportedException(name)));

        /// <summary>
        /// In the data a link to the current profile's host and port keeps that address's http
        /// scheme, while other hosts get https; collection ids keep their text prefix, and https
        /// links parse like velbera ones.
        /// </summary>
        [Theory]
        [InlineData("velbera://demo.example.com/acme/item/42", AppLinkActionType.Item, "42", "https://demo.example.com/acme/item/42")]
        [InlineData("velbera://127.0.0.1:5080/acme/workspace/7/", AppLinkActionType.Workspace, "7", "http://127.0.0.1:5080/acme/workspace/7/")]
        [InlineData("velbera://demo.example.com/acme/workspace/7/collection/list12", AppLinkActionType.Collection, "list12", null)]
        [InlineData("https://demo.example.com/acme/dashboard/collection/smartlist3", AppLinkActionType.Collection, "smartlist3", null)]
        [InlineData("velbera://demo.example.com/acme/profile?token=abc", AppLinkActionType.Profile, null, "https://demo.example.com/acme/profile?token=abc")]
        [InlineData("velbera://demo.example.com/acme/login", AppLinkActionType.RedirectToLoginScreen, null, null)]
        [InlineData("velbera://demo.example.com/acme/dashboard", AppLinkActionType.Default, null, null)]
        public void A_link_is_parsed_into_its_type_and_id(string link, AppLinkActionType type, string id, string webAddress)
        {
            var service = NewService();

            service.InitializeAppLink(new Uri(link));

            Assert.True(service.AppLinkIsInitialized());
            Assert.Equal(type, service.CurrentAppLink.LinkActionType);
            Assert.Equal(id, (service.CurrentAppLink as AppLinkWithId)?.Id);
            if (webAddress != null) Assert.Equal(webAddress, service.CurrentAppLink.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Refused cases: a non-numeric item id, an extra path segment, a purely numeric collection
        /// id and an ftp scheme.
        /// </summary>
        [Theory]
        [InlineData("velbera://demo.example.com/acme/item/abc")]
        [InlineData("velbera://demo.example.com/acme/item/5/extra")]
        [InlineData("velbera://demo.example.com/acme/workspace/7/collection/12")]
        [InlineData("ftp://demo.example.com/acme/item/5")]
        public void A_link_naming_nothing_the_app_opens_is_refused(string link)
        {
            var service = NewService();
            // A valid link first shows that a refused one also clears the earlier link.
            service.InitializeAppLink(new Uri("velbera://demo.example.com/acme/item/1"));

            var error = Assert.Throws<FennofenException>(() => service.InitializeAppLink(new Uri(link)));

            Assert.Equal(AppResources.InvalidAppLink, error.Message);
            Assert.False(service.AppLinkIsInitialized());
        }

        /// <summary>
        /// Records each call in order, so the test can check what ran and how often.
        /// </summary>
        private class RecordingAction : IAppLinkAction
        {
            public List<string> Calls { get; } = new List<string>();
            public Task ExecuteAppLink() { Calls.Add("execute"); return Task.CompletedTask; }
            public Task ProceedExecutingAppLinkAction() { Calls.Add("proceed"); return Task.CompletedTask; }
        }

        /// <summary>
        /// Trace: execute and proceed each run once for link 1; after link 2 replaces it, the
        /// second proceed adds nothing and the action no longer counts as set.
        /// </summary>
        [Fact]
        public async Task The_action_runs_for_the_current_link_until_it_is_cleared_or_replaced()
        {
            var service = NewService();
            var action = new RecordingAction();
            service.InitializeAppLink(new Uri("velbera://demo.example.com/acme/item/1"));
            service.SetAppLinkAction(action);

            await service.ExecuteAppLinkAction();
            Assert.True(service.AppLinkAndActionAreInitialized());
            await service.ProceedWithExecutingAppLinkAction();
            service.InitializeAppLink(new Uri("velbera://demo.example.com/acme/item/2"));
            await service.ProceedWithExecutingAppLinkAction();

            Assert.Equal(new[] { "execute", "proceed" }, action.Calls);
            Assert.False(service.AppLinkAndActionAreInitialized());
            service.ClearCurrentAppLink();
            Assert.False(service.AppLinkIsInitialized());
        }

        [Fact]
        public async Task A_link_that_came_before_any_sign_in_takes_the_scheme_of_the_profile_signed_in_when_it_runs()
        {
            // The stub returns whatever profile current holds, so no profile is signed in while
            // the link is parsed.
            Profile current = null;
            var service = new AppLinksService(Double<IProfileService>.Of((name, args) => current));
            service.InitializeAppLink(new Uri("velbera://127.0.0.1:5080/item/102"));
            service.SetAppLinkAction(new RecordingAction());

            // The profile is set only before the action proceeds, and the web address then takes
            // its http scheme.
            current = new Profile { ApiInfo = new ApiInfo { ApiUrl = "http://127.0.0.1:5080/" } };
            await service.ProceedWithExecutingAppLinkAction();

            Assert.Equal("http://127.0.0.1:5080/item/102", service.CurrentAppLink.Uri.AbsoluteUri);
        }
    }
}

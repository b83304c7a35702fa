/*
 * Exposes a list view model over HTTP with EmbedIO: GET / returns the instance resolved from
 * AppContainer, and POST /addItem resolves it, appends the item and returns it.
 */
using System.Collections.Generic;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using VelbeRa.Fennofen.Core.DI;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage
{
    public class ListPageController : WebApiController
    {
        private ListPageViewModel VM;
        public readonly string PERSISTENCE_KEY = "ListPageViewModel";


        [Route(HttpVerbs.Get, "/")]
        public NewListPageViewModel Get()
        {
            return AppContainer.Container.Resolve<NewListPageViewModel>();
        }


        [Route(HttpVerbs.Post, "/addItem")]
        public NewListPageViewModel AddItem(string item)
        {
            // Each request resolves the view model again, so an added item appears in later GET
            // responses only if the container hands back a shared instance.
            var vm = AppContainer.Container.Resolve<NewListPageViewModel>();
            vm.Items.Add(item);
            return vm;
        }
    }

    public class NewListPageViewModel
    {
        public void AddItem(string item) => Items.Add(item);
        
        public List<string> Items { get; set; } = new List<string>();

    }
}

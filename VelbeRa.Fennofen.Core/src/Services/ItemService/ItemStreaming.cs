/*
 * Pages through an item endpoint. Init records the address and page size and resets the page
 * counter. Each subscription to Next then fetches the following page, passes every item through
 * the store's Store method, and reports the total and whether more pages remain.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading
{
    /// <summary>Reads the items of a server address page by page (each Next() the following page) and stores them.</summary>
    public class ItemStreaming : IItemStreaming
    {
        private readonly ItemStore _store;
        private string _url;
        private int _pageSize;
        private int _page;

        public ItemStreaming(ItemStore store)
        {
            _store = store;
        }

        public Task Init(string url, int pageSize)
        {
            _url = url ?? throw new ArgumentNullException(nameof(url));
            // A zero or negative size falls back to the shared default page size.
            _pageSize = pageSize > 0 ? pageSize : Models.FilterModel.PageSize;
            _page = 0;
            return Task.CompletedTask;
        }

        public IObservable<StreamingResponse> Next() => Observable.FromAsync(async () =>
        {
            if (_url == null)
            {
                throw new InvalidOperationException("Init must be called before Next.");
            }

            // The counter is pre-incremented, so the first Next after Init asks for page 1.
            var page = ++_page;
            // Keeps a query string already present in the address.
            var separator = _url.Contains("?") ? "&" : "?";
            var result = await _store.Rest.Get<PagedResultDTO<ItemDTO>>($"{_url}{separator}page={page}&pageSize={_pageSize}").ConfigureAwait(false);
            var total = (int)(result.Paging?.TotalRecordCount ?? result.Data.Count);
            // For example, page 3 of size 20 with a total of 55 gives 60 < 55, so HasMore is
            // false.
            return new StreamingResponse { Data = result.Data.Select(_store.Store).ToList(), TotalCount = total, HasMore = page * _pageSize < total };
        });
    }
}

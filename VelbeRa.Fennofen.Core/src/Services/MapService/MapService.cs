using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.MapService.MapServiceRemote;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.MapService
{
    /// <summary>
    /// The markers of a list inside the visible region (markers on the same spot grouped under the
    /// first), and the items behind tapped markers.
    /// </summary>
    public class MapService : IMapService
    {
        private readonly IMapServiceRemote _remote;
        private readonly ItemStore _store;

        public MapService(IMapServiceRemote remote, ItemStore store)
        {
            _remote = remote;
            _store = store;
        }

        public IObservable<MapData> LoadMapItems(string listId, VisibleRegionProperty region, int zoomLevel, DateTime lastTimeStamp) => Observable.FromAsync(async () =>
        {
            var corners = new List<MarkerDTO>
            {
                new MarkerDTO { Id = listId, MarkerType = MarkerType.LocationMarker, Latitude = region.TopCorner, Longitude = region.LeftCorner },
                new MarkerDTO { Id = listId, MarkerType = MarkerType.LocationMarker, Latitude = region.BottomCorner, Longitude = region.RightCorner }
            };
            var markers = (await _remote.GetMapData(new MapDataRequest { Markers = corners, LastTimeStamp = lastTimeStamp }).ConfigureAwait(false)).Select(Marker.FromDto);
            return new MapData
            {
                LastTimeStamp = lastTimeStamp,
                Markers = markers.GroupBy(m => (m.Latitude, m.Longitude)).Select(g =>
                {
                    var first = g.First();
                    first.IsOverlappingMarker = g.Count() > 1;
                    first.ListOverlappingMarkers = g.Count() > 1 ? g.ToList() : new List<Marker>();
                    return first;
                }).ToList()
            };
        });

        public IObservable<StreamingResponse> LoadPinItems(List<Marker> markers, string listId) => Observable.FromAsync(async () =>
        {
            var ids = markers.Select(m => int.TryParse(m.Id, out var id) ? id : 0).Where(id => id > 0).Distinct().ToList();
            var items = (await _store.Rest.Post<List<ItemDTO>>("items/by-ids", ids).ConfigureAwait(false)).Select(_store.Store).ToList();
            return new StreamingResponse { Data = items, TotalCount = items.Count };
        });
    }
}

namespace VelbeRa.Fennofen.Core.Services.MapService.MapServiceRemote
{
    /// <summary>The server's markers for a region: the request's two location markers are its corners and name the list.</summary>
    public class MapServiceRemote : IMapServiceRemote
    {
        private readonly ItemStore _store;

        public MapServiceRemote(ItemStore store)
        {
            _store = store;
        }

        public Task<List<MarkerDTO>> GetMapData(MapDataRequest request) => _store.Rest.Post<List<MarkerDTO>>("map", request);
    }
}

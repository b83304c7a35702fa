// Part of the Fennofen server stand-in: map markers of a list's items inside the visible region, and the custom pin images.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class MapRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            // The request's two location markers are the region's corners; their id names the list ("list1").
            app.MapPost(ServerHost.Api + "/map", async (HttpRequest request) =>
            {
                var body = await request.ReadDto<MapDataRequest>();
                return data.Auth(request, content, () =>
                {
                    var corners = body?.Markers?.Where(m => m.MarkerType == MarkerType.LocationMarker).ToList();
                    if (corners == null || corners.Count != 2 || !int.TryParse(corners[0].Id?.Replace("list", ""), out var listId))
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, "The region needs two corners and a list.");
                    }

                    double south = Math.Min(corners[0].Latitude, corners[1].Latitude), north = Math.Max(corners[0].Latitude, corners[1].Latitude);
                    double west = Math.Min(corners[0].Longitude, corners[1].Longitude), east = Math.Max(corners[0].Longitude, corners[1].Longitude);
                    var markers = content.Items.Where(i => i.ListId == listId)
                        .Select(i => (Item: i, Location: i.Properties.FirstOrDefault(p => p.Type == ItemFieldTypeDTO.Location)?.LocationValue))
                        .Where(x => x.Location?.Latitude is double lat && x.Location.Longitude is double lon && lat >= south && lat <= north && lon >= west && lon <= east)
                        .Select(x => new MarkerDTO
                        {
                            Id = x.Item.Id.ToString(), Latitude = x.Location.Latitude.Value, Longitude = x.Location.Longitude.Value, MarkerType = MarkerType.Pin, ClusterSize = 1,
                            MarkerCode = content.Text(x.Item.Properties.FirstOrDefault(p => p.PropertyId == ContentData.StatusField)),
                            Color = content.CustomMarkers.Any() ? "#2E7D32" : null
                        }).ToList();
                    return ServerHost.Dto(markers);
                });
            });

            app.MapGet(ServerHost.Api + "/map/markers", (HttpRequest request) => data.Auth(request, content, () => ServerHost.Dto(content.CustomMarkers)));
        }
    }
}

// Part of the Fennofen server stand-in: the user's notifications (list, read, acknowledge), analytics uploads, attachment download
// by id, and the SignalR feedback hub that pushes an UpdateItem message when an item's fields were updated, and an error
// message when an update or creation was refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class SyncRoutes
    {
        public const string HubPath = "/fennofen/hubs/feedback";
        public const string FeedbackMethod = "FeedbackMessage";
        private static readonly Regex FieldsUpdate = new Regex(@"^/fennofen/api/items/(\d+)/fields$", RegexOptions.IgnoreCase);
        private static readonly Regex ItemCreation = new Regex(@"^/fennofen/api/lists/(\d+)/items$", RegexOptions.IgnoreCase);

        public static void Map(WebApplication app, ServerData data, ContentData content, string dataPath)
        {
            var notifications = JsonConvert.DeserializeObject<NotificationsData>(File.ReadAllText(dataPath)).Notifications;
            List<ServerNotification> Mine(HttpRequest request) =>
                notifications.Where(n => string.Equals(n.User, data.Authenticate(request).Name, StringComparison.OrdinalIgnoreCase)).ToList();

            var api = ServerHost.Api + "/notifications";
            app.MapGet(api, (HttpRequest request) => data.Auth(request, content, () =>
                Results.Json(Mine(request).OrderByDescending(n => n.RaisedNotification).ToList())));
            app.MapGet(api + "/unread", (HttpRequest request) => data.Auth(request, content, () => Results.Json(new { HasUnread = Mine(request).Any(n => !n.IsRead) })));
            app.MapPost(api + "/read", (HttpRequest request) => data.Auth(request, content, () =>
            {
                Mine(request).ForEach(n => n.IsRead = true);
                return Results.NoContent();
            }));
            app.MapPost(api + "/acknowledge", (HttpRequest request) => data.Auth(request, content, () =>
            {
                var mine = Mine(request);
                notifications.RemoveAll(mine.Contains);
                return Results.NoContent();
            }));

            // The app's analytics events, kept in memory.
            var events = new List<object>();
            app.MapPost(ServerHost.Api + "/analytics/events", async (HttpRequest request) =>
            {
                if (data.Authenticate(request) == null)
                {
                    return ServerHost.Unauthorized();
                }

                var body = JsonConvert.DeserializeObject<List<object>>(await new StreamReader(request.Body).ReadToEndAsync());
                lock (events)
                {
                    events.AddRange(body);
                }

                return Results.NoContent();
            });

            // A download by the attachment's id alone (a shortcut knows no item): its name and content.
            app.MapGet(ServerHost.Api + "/attachments/{id:int}", (HttpRequest request, int id) => data.Auth(request, content, () =>
                content.Items.SelectMany(i => i.Attachments).FirstOrDefault(a => a.Id == id) is AttachmentDTO a && content.Files.TryGetValue(id, out var bytes)
                    ? ServerHost.Dto(new AttachmentUploadRequest { Filename = a.Filename, Content = bytes })
                    : ContentRoutes.NotFound("The attachment")));

            // The hub takes the bearer token from the query, as WebSockets cannot carry the header.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments(HubPath) && context.Request.Query.TryGetValue("access_token", out var token))
                {
                    context.Request.Headers.Authorization = "Bearer " + token;
                }

                var update = FieldsUpdate.Match(context.Request.Path.Value ?? "");
                var creation = ItemCreation.Match(context.Request.Path.Value ?? "");
                if (!HttpMethods.IsPost(context.Request.Method) || !(update.Success || creation.Success))
                {
                    await next();
                    return;
                }

                // The answer is kept to read a refusal's reason, then sent on as it is.
                var body = context.Response.Body;
                using var answer = new MemoryStream();
                context.Response.Body = answer;
                await next();
                answer.Position = 0;
                await answer.CopyToAsync(body);
                context.Response.Body = body;
                if (update.Success && context.Response.StatusCode == StatusCodes.Status200OK)
                {
                    await Push(context.RequestServices, new FeedbackMessageDto
                    {
                        ItemId = int.Parse(update.Groups[1].Value),
                        Data = JsonConvert.SerializeObject(new { Type = "UpdateItem", ItemId = int.Parse(update.Groups[1].Value) })
                    });
                }
                else if (context.Response.StatusCode >= StatusCodes.Status400BadRequest && context.Response.StatusCode != StatusCodes.Status401Unauthorized)
                {
                    // A refused update or creation: its reason, as an error for the item (the list's for a creation).
                    var reason = (string)Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(answer.ToArray()))
                        .GetValue("ErrorMessage", StringComparison.OrdinalIgnoreCase);
                    var itemId = update.Success ? int.Parse(update.Groups[1].Value) : -1;
                    await Push(context.RequestServices, new FeedbackMessageDto
                    {
                        ItemId = itemId,
                        Messages = { new FeedbackMessageInfoDto { Level = LogLevel.Error, Message = update.Success ? $"Item {itemId}: {reason}" : reason } }
                    });
                }
            });
            app.MapHub<FeedbackHub>(HubPath);
        }

        /// <summary>Sends the message to every connected device.</summary>
        public static Task Push(IServiceProvider services, FeedbackMessageDto message) =>
            services.GetRequiredService<IHubContext<FeedbackHub>>().Clients.All.SendAsync(FeedbackMethod, DtoConfigurator.DtoConverter.DtoToJson(message));
    }

    /// <summary>The hub the devices connect to for feedback messages; only signed-in users stay connected.</summary>
    public class FeedbackHub : Hub
    {
        private readonly ServerData _data;

        public FeedbackHub(ServerData data)
        {
            _data = data;
        }

        public override Task OnConnectedAsync()
        {
            if (_data.Authenticate(Context.GetHttpContext().Request) == null)
            {
                Context.Abort();
            }

            return base.OnConnectedAsync();
        }
    }

    public class NotificationsData
    {
        public List<ServerNotification> Notifications { get; set; } = new List<ServerNotification>();
    }

    /// <summary>A notification of a user; NotificationType is the number of its kind (e.g. 2 item created, 7 status changed).</summary>
    public class ServerNotification
    {
        public int Id { get; set; }
        public string User { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime RaisedNotification { get; set; }
        public string NotificationType { get; set; }
        public int ItemId { get; set; }
        public bool IsRead { get; set; }
    }
}

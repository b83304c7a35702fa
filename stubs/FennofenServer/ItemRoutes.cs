// Part of the Fennofen server stand-in: items (read, create, child items, field updates, delete), state
// transitions with their parameters and required fields, comments and attachments (upload, download, delete).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    /// <summary>A field update with the answers to the parameters of the state transition it makes.</summary>
    public class FieldsUpdate : ItemUpdateRequest
    {
        public List<PropertyValue> Parameters { get; set; }
    }

    public static class ItemRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            var api = ServerHost.Api + "/items/{id:int}";
            app.MapGet(api, (HttpRequest request, int id) => data.Auth(request, content, () => WithItem(content, id, item => ServerHost.Dto(item))));

            app.MapPost(ServerHost.Api + "/items/by-ids", async (HttpRequest request) =>
            {
                var ids = await request.ReadDto<List<int>>() ?? new List<int>();
                return data.Auth(request, content, () => ServerHost.Dto(content.Items.Where(i => ids.Contains(i.Id)).ToList()));
            });

            // Creates an item in the list (a child item when parentItemId is given) from the sent field values.
            app.MapPost(ServerHost.Api + "/lists/{listId:int}/items", async (HttpRequest request, int listId, int? parentItemId) =>
            {
                var body = await request.ReadDto<ItemUpdateRequest>();
                return data.Auth(request, content, () =>
                {
                    var list = content.List(listId);
                    if (list == null || !list.CanCreateItem)
                    {
                        return list == null ? ContentRoutes.NotFound("The list") : ServerHost.Error(StatusCodes.Status403Forbidden, "Items cannot be created in this list.");
                    }

                    if (parentItemId.HasValue && content.Item(parentItemId.Value)?.ListId != list.ParentListId)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, "The parent item does not hold this list.");
                    }

                    var item = new ItemDTO { Id = content.NextId(), ListId = listId, ParentId = parentItemId };
                    content.Complete(item);
                    var missing = item.Properties.FirstOrDefault(p => p.IsRequired && body?.Properties?.Any(v => v.PropertyId == p.PropertyId && Filled(v)) != true);
                    var error = missing != null ? $"{missing.ScreenLabel} is required." : content.Update(item, body?.Properties);
                    if (error != null)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, error);
                    }

                    item.Properties.First(p => p.PropertyId == "sf1").Value = item.Id;
                    content.Items.Add(item);
                    if (parentItemId.HasValue)
                    {
                        content.Item(parentItemId.Value).HasChildren = true;
                        content.CountChildren(content.Item(parentItemId.Value));
                    }

                    return ServerHost.Dto(item);
                });
            });

            app.MapPost(api + "/fields", async (HttpRequest request, int id) =>
            {
                var body = await request.ReadDto<FieldsUpdate>();
                return data.Auth(request, content, () => WithItem(content, id, item =>
                {
                    if (body?.Properties?.FirstOrDefault(p => item.Properties.FirstOrDefault(f => f.PropertyId == p.PropertyId)?.IsReadOnly == true) is ItemPropertyDTO readOnly)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, $"{readOnly.PropertyId} is read-only.");
                    }

                    var before = item.Properties.FirstOrDefault(p => p.PropertyId == ContentData.StatusField)?.ValueId;
                    var snapshot = Newtonsoft.Json.JsonConvert.SerializeObject(item.Properties);
                    var error = content.Update(item, body?.Properties) ?? Transition(content, item, before);
                    if (error != null)
                    {
                        item.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemPropertyDTO>>(snapshot);
                        return ServerHost.Error(StatusCodes.Status400BadRequest, error);
                    }

                    // The answers to the transition's parameters go into the item's history as a comment.
                    var transition = content.List(item.ListId ?? 0)?.Transitions.FirstOrDefault(t => t.ToStatusId == item.Properties.FirstOrDefault(p => p.PropertyId == ContentData.StatusField)?.ValueId);
                    if (body?.Parameters?.Count > 0 && transition != null && before != transition.ToStatusId)
                    {
                        item.Comments.Add(new CommentDTO
                        {
                            Id = content.NextId(), CreationDate = DateTime.UtcNow, CreatedBy = data.Authenticate(request).Name,
                            Description = transition.Title + ": " + string.Join(", ", transition.Parameters.Select(p => p.ScreenLabel + ": "
                                + body.Parameters.FirstOrDefault(a => a.Id?.ToString() == new string(p.ParameterId.Where(char.IsDigit).ToArray()))?.Value))
                        });
                    }

                    return ServerHost.Dto(item);
                }));
            });

            app.MapDelete(api, (HttpRequest request, int id) => data.Auth(request, content, () => WithItem(content, id, item =>
            {
                content.Items.RemoveAll(i => i.Id == id || i.ParentId == id);
                return Results.NoContent();
            })));

            app.MapGet(api + "/children", (HttpRequest request, int id, int listId) => data.Auth(request, content, () => WithItem(content, id, item =>
                ServerHost.Dto(content.Items.Where(i => i.ParentId == id && i.ListId == listId).ToList()))));

            // The transitions open from the item's current status.
            app.MapGet(api + "/transitions", (HttpRequest request, int id) => data.Auth(request, content, () => WithItem(content, id, item =>
                ServerHost.Dto(new ItemTransitionsDTO
                {
                    StateTransitionDTOs = Open(content, item).Select(t => new StateTransitionDTO
                    {
                        Id = t.ToStatusId,
                        Title = t.Title,
                        ActionType = StateTransitionActionTypeDTO.Primary,
                        ScriptParameterResponse = new ScriptParameterResponse { Title = t.Title, Parameters = t.Parameters }
                    }).ToList()
                }))));

            app.MapGet(api + "/transitions/{toStatusId:int}/parameters", (HttpRequest request, int id, int toStatusId) => data.Auth(request, content, () => WithItem(content, id, item =>
                Open(content, item).FirstOrDefault(t => t.ToStatusId == toStatusId) is ServerTransition t
                    ? ServerHost.Dto(new ScriptParameterResponse { Title = t.Title, Parameters = t.Parameters })
                    : ServerHost.Error(StatusCodes.Status400BadRequest, "The item cannot move to that status."))));

            // The required fields of the transition that are still empty.
            app.MapGet(api + "/required-fields", (HttpRequest request, int id, int? toStatusId) => data.Auth(request, content, () => WithItem(content, id, item =>
                ServerHost.Dto((Open(content, item).FirstOrDefault(t => t.ToStatusId == toStatusId)?.RequiredFields ?? new List<string>())
                    .Where(f => !Filled(item.Properties.FirstOrDefault(p => p.PropertyId == f))).ToList()))));

            // A text field as a page for the app's web view (a rich-text field's value as it is stored), which carries the token in the query (btoken "Bearer  x" or ctoken "x").
            app.MapGet(api + "/fields/{field}.html", (HttpRequest request, int id, string field, string btoken, string ctoken) =>
            {
                request.Headers.Authorization = "Bearer " + (ctoken ?? btoken?.Substring(Math.Min(btoken.Length, "Bearer".Length)).Trim());
                return data.Auth(request, content, () => WithItem(content, id, item =>
                    item.Properties.FirstOrDefault(p => string.Equals(p.PropertyId, field, StringComparison.OrdinalIgnoreCase)) is ItemPropertyDTO p
                        ? Results.Content($"<html><body><h3>{WebUtility.HtmlEncode(p.ScreenLabel)}</h3><div>{(p.Type == ItemFieldTypeDTO.Rtf ? p.Value?.ToString() : WebUtility.HtmlEncode(content.Text(p)).Replace("\n", "<br/>"))}</div></body></html>", "text/html")
                        : ContentRoutes.NotFound("The field")));
            });

            app.MapPost(api + "/comments", async (HttpRequest request, int id) =>
            {
                var comment = await request.ReadDto<CommentDTO>();
                return data.Auth(request, content, () => WithItem(content, id, item =>
                {
                    if (string.IsNullOrWhiteSpace(comment?.Description))
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, "A comment needs a text.");
                    }

                    comment.Id = content.NextId();
                    comment.CreationDate = DateTime.UtcNow;
                    comment.CreatedBy = data.Authenticate(request).Name;
                    item.Comments.Add(comment);
                    return ServerHost.Dto(comment);
                }));
            });

            app.MapPost(api + "/attachments", async (HttpRequest request, int id) =>
            {
                var upload = await request.ReadDto<AttachmentUploadRequest>();
                return data.Auth(request, content, () => WithItem(content, id, item =>
                {
                    if (upload?.Content == null || string.IsNullOrEmpty(upload.Filename))
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, "An attachment needs a file name and content.");
                    }

                    var attachment = new AttachmentDTO
                    {
                        Id = content.NextId(), Filename = upload.Filename, FileSize = upload.Content.Length, CreationDate = DateTime.UtcNow,
                        CreatedBy = data.Authenticate(request).Name, CustomFieldId = int.TryParse(new string((upload.CustomFieldId ?? "").Where(char.IsDigit).ToArray()), out var f) ? f : (int?)null
                    };
                    content.Files[attachment.Id] = upload.Content;
                    item.Attachments.Add(attachment);
                    return ServerHost.Dto(attachment);
                }));
            });

            app.MapGet(api + "/attachments/{attachmentId:int}", (HttpRequest request, int id, int attachmentId) => data.Auth(request, content, () => WithItem(content, id, item =>
                item.Attachments.FirstOrDefault(a => a.Id == attachmentId) is AttachmentDTO a && content.Files.TryGetValue(a.Id, out var bytes)
                    ? ServerHost.Dto(new AttachmentUploadRequest { ItemId = id, ListId = item.ListId ?? 0, Filename = a.Filename, Content = bytes })
                    : ContentRoutes.NotFound("The attachment"))));

            app.MapDelete(api + "/attachments/{attachmentId:int}", (HttpRequest request, int id, int attachmentId) => data.Auth(request, content, () => WithItem(content, id, item =>
            {
                if (item.Attachments.RemoveAll(a => a.Id == attachmentId) == 0)
                {
                    return ContentRoutes.NotFound("The attachment");
                }

                content.Files.Remove(attachmentId);
                return Results.NoContent();
            })));
        }

        /// <summary>Sets the answer field (by its field id) of a question of the audit; answers with the whole audit.</summary>
        public static void MapAudits(WebApplication app, ServerData data, ContentData content) =>
            app.MapPost(ServerHost.Api + "/audits/{auditId:int}/answers", async (HttpRequest request, int auditId) =>
            {
                var answer = await request.ReadDto<ItemPropertyDTO>();
                return data.Auth(request, content, () =>
                {
                    var item = content.Items.FirstOrDefault(i => i.Audit?.Id == auditId);
                    if (item == null)
                    {
                        return ContentRoutes.NotFound("The audit");
                    }

                    var field = Questions(item.Audit.Root).SelectMany(q => q.AnswerFields ?? new List<ItemPropertyDTO>()).FirstOrDefault(f => f.PropertyId == answer?.PropertyId);
                    if (field == null)
                    {
                        return ServerHost.Error(StatusCodes.Status400BadRequest, $"The audit has no answer {answer?.PropertyId}.");
                    }

                    (field.Value, field.ValueId, field.SelectedValueIds) = (answer.Value, answer.ValueId, answer.SelectedValueIds);
                    return ServerHost.Dto(item.Audit);
                });
            });

        private static IEnumerable<QuestionModel> Questions(TopicModel topic) =>
            topic == null ? Enumerable.Empty<QuestionModel>() : topic.Questions.Concat(topic.Topics.SelectMany(Questions));

        private static IResult WithItem(ContentData content, int id, Func<ItemDTO, IResult> route) =>
            content.Item(id) is ItemDTO item ? route(item) : ContentRoutes.NotFound("The item");

        private static IEnumerable<ServerTransition> Open(ContentData content, ItemDTO item)
        {
            var status = item.Properties.FirstOrDefault(p => p.PropertyId == ContentData.StatusField)?.ValueId;
            return content.List(item.ListId ?? 0)?.Transitions.Where(t => t.ToStatusId != status && (t.FromStatusIds.Count == 0 || status.HasValue && t.FromStatusIds.Contains(status.Value)))
                   ?? Enumerable.Empty<ServerTransition>();
        }

        /// <summary>A status change must be one of the list's transitions, with its required fields filled; null when it is.</summary>
        private static string Transition(ContentData content, ItemDTO item, int? before)
        {
            var after = item.Properties.FirstOrDefault(p => p.PropertyId == ContentData.StatusField)?.ValueId;
            var transitions = content.List(item.ListId ?? 0)?.Transitions ?? new List<ServerTransition>();
            if (after == before || transitions.Count == 0)
            {
                return null;
            }

            var transition = transitions.FirstOrDefault(t => t.ToStatusId == after && (t.FromStatusIds.Count == 0 || before.HasValue && t.FromStatusIds.Contains(before.Value)));
            var missing = transition?.RequiredFields.Select(f => item.Properties.FirstOrDefault(p => p.PropertyId == f)).FirstOrDefault(p => !Filled(p));
            return transition == null ? "The item cannot move to that status." : missing != null ? $"{missing.ScreenLabel} is required." : null;
        }

        private static bool Filled(ItemPropertyDTO p) =>
            p != null && (p.ValueId.HasValue || p.SelectedValueIds?.Count > 0 || p.LocationValue?.Latitude != null || !string.IsNullOrWhiteSpace(p.Value?.ToString()));
    }
}

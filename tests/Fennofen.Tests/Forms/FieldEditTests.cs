/*
 * Checks that PropertyChangedListener passes each edit of a subscribed field to the update service
 * until that field is unsubscribed. It uses a fake service that records "id=value" for every field
 * save, in call order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using Xunit;

namespace Fennofen.Tests.FormsApp
{
    public class FieldEditTests
    {
        /// <summary>
        /// Only the IProperty overload of UpdateItemField records anything. The other members
        /// finish at once with empty results.
        /// </summary>
        private sealed class RecordingUpdateService : IUpdateService
        {
            public List<string> Saved { get; } = new List<string>();
            public Task UpdateItemField(IProperty property) { Saved.Add(property.PropertyId + "=" + property.Value); return Task.CompletedTask; }
            public Task UpdateItemField(PropertyUpdateRequest request) => Task.CompletedTask;
            public Task UpdateAuditQuestion(int auditId, IProperty property, bool isAttachment) => Task.CompletedTask;
            public Task CreateItemAttachment(UploadAttachmentData data) => Task.CompletedTask;
            public Task<int> CreateNewChildItem(int childListServerId, string title, int parentItemId, int parentItemServerId, ItemUpdateRequest request) => Task.FromResult(0);
        }

        private static TextProperty Field(string id) =>
            new TextProperty(new ItemProperty { PropertyId = id, ScreenLabel = id, ItemFieldType = ItemFieldTypeDTO.TEXT });

        [Fact]
        public void AnEditedFieldIsSavedUntilItIsUnsubscribed()
        {
            var updates = new RecordingUpdateService();
            // The other two constructor arguments are null. The test drives only field edits.
            var listener = new PropertyChangedListener(updates, null, null);
            var title = Field("sf1");
            var notes = Field("f2");
            listener.Subscribe(new IProperty[] { title, notes });

            title.TypedValue = "Pump 4";
            listener.Unsubscribe(title);
            title.TypedValue = "Pump 5";
            notes.TypedValue = "checked";

            // Order matters: the title's first edit, then the notes. "Pump 5" is absent because
            // the title was unsubscribed before that edit.
            Assert.Equal(new[] { "sf1=Pump 4", "f2=checked" }, updates.Saved);
        }
    }
}

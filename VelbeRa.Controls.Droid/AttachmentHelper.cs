/*
 * Hands a local file to whatever Android app can view it. It returns true once an activity was
 * started, and false when the path is empty, the file is missing, or no app accepts the intent.
 * The MIME type comes from the case-insensitive extension table. The content URI is built from the
 * package name, a fixed provider path and the file's name alone, so only the name, not its folder,
 * reaches the viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AUri = Android.Net.Uri;

namespace VelbeRa.Controls.Droid
{
    /// <summary>
    /// Opens a downloaded attachment in the viewer app the phone has for its type: a VIEW intent on the app's
    /// file-provider URI, with read permission granted to the viewer.
    /// </summary>
    public class AttachmentHelper : IAttachmentHelper
    {
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".pdf"] = "application/pdf", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png",
            [".gif"] = "image/gif", [".txt"] = "text/plain", [".csv"] = "text/csv", [".doc"] = "application/msword",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            [".xls"] = "application/vnd.ms-excel", [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            [".mp4"] = "video/mp4", [".zip"] = "application/zip",
        };

        public Task<bool> OpenAttachment(string localFilePath)
        {
            // The task is always already complete when returned; nothing here is awaited.
            if (string.IsNullOrEmpty(localFilePath) || !File.Exists(localFilePath))
            {
                return Task.FromResult(false);
            }

            var context = Application.Context;
            MimeTypes.TryGetValue(Path.GetExtension(localFilePath), out var mimeType);
            // The file name is percent-encoded, e.g. "my file.pdf" becomes "my%20file.pdf".
            var uri = AUri.Parse("content://" + context.PackageName + ".fileProvider/files/" + Uri.EscapeDataString(Path.GetFileName(localFilePath)));
            var intent = new Intent(Intent.ActionView).SetData(uri).SetType(mimeType ?? "*/*")
                .AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
            // Starting an activity from Application.Context needs the NewTask flag set above.
            // ActivityNotFoundException means no installed app handles the intent.
            try
            {
                context.StartActivity(intent);
                return Task.FromResult(true);
            }
            catch (ActivityNotFoundException)
            {
                return Task.FromResult(false);
            }
        }
    }
}

/*
 * Picks the view template for each attachment item: loading placeholders get a placeholder view,
 * while other attachments are matched by file extension to a video, image or generic file view.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    public class AttachmentFileDataTemplateSelector : DataTemplateSelector
    {
        public static void Init()
        {
           
        }
        
        /// <summary>
        /// Built once and shared by every selector, so each lookup hands back the same DataTemplate
        /// instance for a type.
        /// </summary>
        private static readonly Dictionary<AttachmentType, DataTemplate> _dataTemplates = new Dictionary<AttachmentType, DataTemplate>()
        {
            [AttachmentType.Video] = new DataTemplate(typeof(VideoAttachmentView)),
            [AttachmentType.Image] = new DataTemplate(typeof(AttachmentImageView)),
            [AttachmentType.File] = new DataTemplate(typeof(AttachmentFileView)),
            [AttachmentType.LoadingPlaceholder] = new DataTemplate(typeof(AttachmentLoadingPlaceholderView)),
        };

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var attachment = item as Attachment;
            // Items that are not Attachment objects get no template.
            if (attachment == null)
            {
                return null;
            }

            // Tested before the extension switch, so a placeholder never gets a template from its
            // extension.
            if (item is AttachmentLoadingPlaceholder)
            {
                return _dataTemplates[AttachmentType.LoadingPlaceholder];
            }
            
            // Lowercasing lets ".PNG" match ".png" and pick the image view; Extension needs its
            // leading dot.
            switch (attachment.Extension.ToLowerInvariant())
            {
                case ".mp4":
                case ".3gp":
                    return _dataTemplates[AttachmentType.Video];
                case ".jpg":
                case ".png":
                case ".ico":
                case ".gif":
                case ".jpeg":
                    return _dataTemplates[AttachmentType.Image];
                
                
                // Any other extension, such as ".pdf", falls back to the generic file view.
                default:
                    return _dataTemplates[AttachmentType.File];
            }
        }
    }
}

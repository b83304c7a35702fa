using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Extensions;
using System.Text;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class PropertyExtensions
    {
        /// <summary>
        /// Waits until all attachments have completed the uploading process.
        /// </summary>
        public static async Task WaitForLockedAttachmentsToComplete(this IEnumerable<IProperty> properties)
        {
            // Checks every 200 ms with no timeout, and returns only when no AttachmentsProperty
            // reports ViewModelIsLocked. The sequence is enumerated again on each check.
            while (properties.OfType<AttachmentsProperty>().Any(x => x.ViewModelIsLocked))
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Serializes the values of the current property collection into 1 string.
        /// </summary>
        public static string SerializePropertyValues(this IEnumerable<IProperty> properties)
        {
            var sb = new StringBuilder();

            // Writes one line per property, in order. A null value still writes an empty line, so
            // line positions stay aligned with the properties.
            properties.ForEach(x => sb.AppendLine(x.Value?.ToString()));

            return sb.ToString();
        }
    }
}

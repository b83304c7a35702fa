/*
 * Reads a field's raw value into a list of Tag objects once, at construction, and marks the field
 * read-only; the field counts as filled when at least one tag was read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A read-only list of coloured tags.</summary>
    public class TagsProperty : Property<string>
    {
        public TagsProperty(ItemProperty property) : base(property)
        {
            Tags = ParseTags(property.Value);
            ReadOnly = true;
        }

        public List<Tag> Tags { get; }

        public override bool IsHasValue => Tags.Count > 0;

        public override string DisplayTypedValue { get; set; }

        public override string AutomationId => "AutomationId_TagsField_" + Label;

        /// <summary>
        /// Accepts a JSON array token, text whose first non-blank character is '[', or a tag
        /// sequence; null, a JSON object, or malformed JSON gives an empty list, so Tags is never
        /// null.
        /// </summary>
        private static List<Tag> ParseTags(object value)
        {
            try
            {
                switch (value)
                {
                    case JArray array:
                        return array.ToObject<List<Tag>>() ?? new List<Tag>();
                    case string json when json.TrimStart().StartsWith("["):
                        return JsonConvert.DeserializeObject<List<Tag>>(json) ?? new List<Tag>();
                    case IEnumerable<Tag> tags:
                        return new List<Tag>(tags);
                    default:
                        return new List<Tag>();
                }
            }
            catch (JsonException)
            {
                return new List<Tag>();
            }
        }
    }
}

/*
 * Reads a JSON grid tile declared as GridTileDTO by loading the object, reading its Type string
 * and deserializing the same JSON text again as the matching concrete tile class. The second pass
 * uses a static settings object whose resolver strips converters from concrete tiles; the
 * serializer passed in is not used, so its settings do not reach the tile.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace VelbeRa.Fennofen.Dto.Processing.Converters.AbstractClassConverters
{
    public class GridTileDTOConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matches GridTileDTO exactly, not its subclasses.
            return (objectType == typeof(GridTileDTO));
        }

        private static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new BaseSpecifiedConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            string type = jObject["Type"].Value<string>();

            switch (type)
            {
                case "BookmarkGridTile":
                    return JsonConvert.DeserializeObject<BookmarkGridTileDTO>(jObject.ToString(), SpecifiedSubclassConversion);
                case "WelcomePageContentGridTile":
                    return JsonConvert.DeserializeObject<WelcomePageContentGridTileDTO>(jObject.ToString(), SpecifiedSubclassConversion);
                case "WorkspaceContentGridTile":
                    return JsonConvert.DeserializeObject<WorkspaceContentGridTileDTO>(jObject.ToString(), SpecifiedSubclassConversion);
                case "ShortcutGridTile":
                    return JsonConvert.DeserializeObject<ShortcutGridTileDTO>(jObject.ToString(), SpecifiedSubclassConversion);

                // Any Type value outside the four names, including one that differs only in letter
                // case, throws a plain Exception.
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Returning false keeps Json.NET from calling WriteJson and leaves writing to its default
        /// handling.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    /// <summary>
    /// Converts a DTO family between its versions, directly from any version to any other. As a
    /// JsonConverter it reads JSON of any version of the family and returns the latest class.
    /// </summary>
    public abstract class BaseConverter : JsonConverter
    {
        /// <summary>
        /// The latest class of the family.
        /// </summary>
        public abstract Type Latest { get; }

        /// <summary>
        /// The version number of the latest class.
        /// </summary>
        public abstract int Version { get; }

        /// <summary>
        /// The class of each version.
        /// </summary>
        public abstract IReadOnlyDictionary<int, Type> Classes { get; }

        /// <summary>
        /// A DtoVersion of 0 or less (a new object) counts as the version of its class; a version
        /// above the latest, and a target outside 1..Version, count as the latest. A dto already
        /// at the target comes back unchanged.
        /// </summary>
        public BaseDto ConvertBetweenVersions(BaseDto dto, int version)
        {
            if (dto == null)
            {
                return null;
            }

            if (version < 1 || version > Version)
            {
                version = Version;
            }

            dto.DtoVersion = SourceVersion(dto);
            if (dto.DtoVersion == version)
            {
                return dto;
            }

            var converted = ConvertBetweenVersionLocal(dto, version);
            converted.DtoVersion = version;
            return converted;
        }

        internal abstract BaseDto ConvertBetweenVersionLocal(BaseDto dto, int version);

        private int SourceVersion(BaseDto dto)
        {
            if (dto.DtoVersion > Version)
            {
                return Version;
            }

            if (dto.DtoVersion > 0)
            {
                return dto.DtoVersion;
            }

            var own = Classes.FirstOrDefault(c => c.Value == dto.GetType());
            return own.Value == null ? Version : own.Key;
        }

        public override bool CanConvert(Type objectType)
        {
            return Classes.Values.Contains(objectType);
        }

        /// <summary>
        /// Creates the class of the JSON's "v" (the latest when "v" is missing or unknown), fills
        /// it and converts it to the latest version.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var version = json[DtoConfigurator.Version]?.Type == JTokenType.Integer ? json[DtoConfigurator.Version].Value<int>() : 0;
            if (!Classes.TryGetValue(version, out var type))
            {
                version = Version;
                type = Latest;
            }

            var dto = (BaseDto)Activator.CreateInstance(type);
            using (var jsonReader = json.CreateReader())
            {
                serializer.Populate(jsonReader, dto);
            }

            dto.DtoVersion = version;
            return ConvertBetweenVersions(dto, Version);
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A family converter: TBase is the first version, TLatest the last. A conversion takes the
    /// source as the class of its version, creates an empty target, copies the first version's
    /// fields and then the fields each later version adds (or their defaults).
    /// </summary>
    public abstract class BaseConverter<TLatest, TBase> : BaseConverter
        where TLatest : TBase
        where TBase : BaseDto
    {
        private Dictionary<int, Type> _classes;
        private Type _latest;
        private int _version;

        /// <summary>
        /// Used where Newtonsoft creates the converter; the versions come from the class chain
        /// TBase..TLatest.
        /// </summary>
        protected BaseConverter()
        {
        }

        protected BaseConverter(Dictionary<int, Type> classes, Type latest, int version)
        {
            _classes = classes;
            _latest = latest;
            _version = version;
        }

        public override Type Latest => _latest ?? (_latest = typeof(TLatest));

        public override int Version
        {
            get
            {
                EnsureClasses();
                return _version;
            }
        }

        public override IReadOnlyDictionary<int, Type> Classes
        {
            get
            {
                EnsureClasses();
                return _classes;
            }
        }

        private void EnsureClasses()
        {
            if (_classes != null)
            {
                return;
            }

            var chain = new List<Type>();
            for (var type = typeof(TLatest); type != typeof(TBase).BaseType; type = type.BaseType)
            {
                chain.Insert(0, type);
            }

            var first = (typeof(TBase).GetCustomAttributes(typeof(ConverterAttribute), false).FirstOrDefault() as ConverterAttribute)?.Version ?? 1;
            _classes = chain.Select((type, index) => new { type, index }).ToDictionary(c => first + c.index, c => c.type);
            _version = _classes.Keys.Max();
        }

        internal override BaseDto ConvertBetweenVersionLocal(BaseDto dto, int version)
        {
            var fromDto = GetFromDto(dto);
            var toDto = GetToDto(version, fromDto);
            SetCommonProperties(fromDto, toDto);
            SetVersionSpecificProperties(version, fromDto, toDto);
            return toDto;
        }

        internal abstract TBase GetFromDto(BaseDto dto);

        internal abstract TBase GetToDto(int version, TBase fromDto);

        internal abstract void SetCommonProperties(TBase fromDto, TBase toDto);

        internal abstract void SetVersionSpecificProperties(int version, TBase fromDto, TBase toDto);
    }
}

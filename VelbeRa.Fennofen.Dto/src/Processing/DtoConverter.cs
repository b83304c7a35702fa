/*
 * Finds the DTO families of this assembly by grouping types on their ConverterKey, registers one
 * shared converter for each family, and exposes JSON entry points built on that registry. Each
 * family's classes are numbered by how far they sit below the class carrying [Converter]. Reading
 * attaches every family converter, so JSON of any version comes back as the latest class. Writing
 * first converts a family DTO to the version in the server's table. The plain methods keep the
 * same binder and type-name handling but attach no converters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto.Processing
{
    /// <summary>
    /// The registry of the DTO families of this assembly and the JSON entry points. JSON is read
    /// into the latest class of each family and written at the version the server understands
    /// (DtoConfigurator's version table).
    /// </summary>
    public class DtoConverter : IDtoConverter
    {
        /// <summary>
        /// Every version class of a family maps to the same converter instance, so the values
        /// repeat.
        /// </summary>
        private readonly Dictionary<Type, BaseConverter> _converters = new Dictionary<Type, BaseConverter>();
        private readonly JsonSerializerSettings _settings;
        private readonly JsonSerializerSettings _plainSettings;

        /// <summary>
        /// Runs inside DtoConfigurator's static constructor, so it must not read DtoConfigurator,
        /// and a family it cannot register is left out rather than thrown for.
        /// </summary>
        public DtoConverter()
        {
            var families = typeof(DtoConverter).GetTypeInfo().Assembly.DefinedTypes
                .Where(t => t.GetCustomAttribute<ConverterKeyAttribute>(false) != null)
                .GroupBy(t => t.GetCustomAttribute<ConverterKeyAttribute>(false).Key);

            // A family whose registration throws is only written to debug output; the other
            // families still register, and its classes then serialize with no converter.
            foreach (var family in families)
            {
                try
                {
                    Register(family.Select(t => t.AsType()).ToList());
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"DTO family '{family.Key}' is not registered: {ex.Message}");
                }
            }

            _plainSettings = new JsonSerializerSettings
            {
                SerializationBinder = new DtoSerializationBinder(),
                TypeNameHandling = TypeNameHandling.Auto
            };
            // Distinct keeps one entry per family converter, although several classes share it;
            // the binder object is the same one the plain settings use.
            _settings = new JsonSerializerSettings
            {
                SerializationBinder = _plainSettings.SerializationBinder,
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = _converters.Values.Distinct().Cast<JsonConverter>().ToList()
            };
        }

        /// <summary>
        /// Numbers the family's classes by their depth below the class carrying [Converter].
        /// </summary>
        private void Register(List<Type> family)
        {
            // A family in which no class carries [Converter] is skipped without a message.
            var first = family.FirstOrDefault(t => t.GetTypeInfo().GetCustomAttribute<ConverterAttribute>(false) != null);
            if (first == null)
            {
                return;
            }

            var attribute = first.GetTypeInfo().GetCustomAttribute<ConverterAttribute>(false);
            var classes = new Dictionary<int, Type>();
            foreach (var type in family)
            {
                var depth = 0;
                var current = type;
                // Walks up the base types until the first class. Example: if the first class has
                // Version 1, a class one level below gets depth 1 and key 2, and one two levels
                // below gets key 3. A type that never reaches the first class ends with current
                // null and is dropped.
                while (current != null && current != first)
                {
                    current = current.GetTypeInfo().BaseType;
                    depth++;
                }

                if (current != null)
                {
                    // If two types sit at the same depth, the later one in the family replaces the
                    // earlier.
                    classes[attribute.Version + depth] = type;
                }
            }

            // The key set is never empty here, because the first class itself gets depth 0.
            var version = classes.Keys.Max();
            var latest = classes[version];
            var proxy = first.GetTypeInfo().GetCustomAttribute<DeserializationProxyAttribute>(false)?.ProxyType;
            if (proxy != null && proxy != latest)
            {
                // This throw is caught by the constructor's loop, so the family is left
                // unregistered.
                throw new InvalidOperationException($"{proxy.Name} is not the latest class {latest.Name}.");
            }

            // The converter type must have a constructor taking (classes, latest, version).
            var converter = (BaseConverter)Activator.CreateInstance(attribute.ConverterType, classes, latest, version);
            foreach (var type in classes.Values)
            {
                _converters[type] = converter;
            }
        }

        public T JsonToDto<T>(string json) where T : class
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        /// <summary>
        /// A DTO of a family is first converted to the version the server understands.
        /// </summary>
        public string DtoToJson<T>(T dto) where T : class
        {
            object value = dto;
            if (dto is BaseDto baseDto)
            {
                var converter = GetConverter(baseDto);
                if (converter != null)
                {
                    // ConvertBetweenVersions also sets the DtoVersion of the passed DTO to its
                    // source version. It may return a different object. Example: a PickerModel
                    // whose server version is 2 is written as a new PickerModelV2 that shares
                    // Groups and Values.
                    value = converter.ConvertBetweenVersions(baseDto, CompatibleVersion(converter));
                }
                else if (baseDto.DtoVersion <= 0 && DtoConfigurator.GetDtos().TryGetValue(baseDto.GetType().FullName, out var version))
                {
                    // A DTO outside every family, with no version yet, takes its version from the
                    // server's table; otherwise its version is left unchanged.
                    baseDto.DtoVersion = version;
                }
            }

            return JsonConvert.SerializeObject(value, _settings);
        }

        public string JsonSerialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, _plainSettings);
        }

        public T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _plainSettings);
        }

        public T ConvertToLatest<T>(BaseDto dto) where T : BaseDto
        {
            var converter = GetConverter(dto);
            // A DTO with no converter is returned as it is, only cast.
            return (T)(converter == null ? dto : converter.ConvertBetweenVersions(dto, converter.Version));
        }

        public T ConvertToCompatible<T>(BaseDto dto) where T : BaseDto
        {
            var converter = GetConverter(dto);
            return (T)(converter == null ? dto : converter.ConvertBetweenVersions(dto, CompatibleVersion(converter)));
        }

        /// <summary>
        /// The server's version of the family when it sent one, never above the converter's own.
        /// </summary>
        private static int CompatibleVersion(BaseConverter converter)
        {
            // Example: a server version of 2 with converter Version 3 gives 2; a server version of
            // 5 gives 3; no entry gives 3.
            return DtoConfigurator.GetDtos().TryGetValue(converter.Latest.FullName, out var version)
                ? Math.Min(version, converter.Version)
                : converter.Version;
        }

        public BaseConverter GetConverter(Type dtoType)
        {
            // The lookup matches the exact runtime type, so a subclass that is not in a family
            // gets no converter.
            return dtoType != null && _converters.TryGetValue(dtoType, out var converter) ? converter : null;
        }

        public BaseConverter GetConverter<T>() where T : BaseDto
        {
            return GetConverter(typeof(T));
        }

        public BaseConverter GetConverter<T>(T dto) where T : BaseDto
        {
            return GetConverter(dto?.GetType());
        }

        /// <summary>
        /// A class of a family, or any DTO class of this assembly.
        /// </summary>
        public bool TypeIsRegistered(Type type)
        {
            // && binds tighter than ||, so the assembly check applies only to the BaseDto branch.
            return type != null && (_converters.ContainsKey(type)
                                    || typeof(BaseDto).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())
                                    && type.GetTypeInfo().Assembly == typeof(BaseDto).GetTypeInfo().Assembly);
        }
    }
}

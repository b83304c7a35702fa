using System;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    /// <summary>
    /// Checks a converter test runs for one sample version; values combine with |.
    /// </summary>
    [Flags]
    public enum TestScenarios
    {
        None = 0,

        /// <summary>
        /// JSON of the version is read into the latest class with the defaults filled in.
        /// </summary>
        Deserialization = 1,

        /// <summary>
        /// A latest object written at the version gives JSON with that "v".
        /// </summary>
        Serialization = 2,

        /// <summary>
        /// The version written to JSON and read back gives an equal object.
        /// </summary>
        SerializationRoundTrip = 4,
        CustomValidation = 8,
        CustomSerialization = 16
    }

    /// <summary>
    /// Describes one test case of a converter; Name is a free label.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ConverterTestAttribute : Attribute
    {
        public ConverterTestAttribute(int version, string name, TestScenarios scenarios)
        {
            Version = version;
            Name = name;
            Scenarios = scenarios;
        }

        public int Version { get; }
        public string Name { get; }
        public TestScenarios Scenarios { get; }
    }

    /// <summary>
    /// Groups every version class of one DTO family; not inherited, so a subclass outside the
    /// family stays out of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ConverterKeyAttribute : Attribute
    {
        public ConverterKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>
    /// Put on the first class of a family: names its converter and the version number of that
    /// class. Each derived class of the family counts one version more.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ConverterAttribute : Attribute
    {
        public ConverterAttribute(Type converterType, int version)
        {
            ConverterType = converterType;
            Version = version;
        }

        public Type ConverterType { get; }
        public int Version { get; }
    }

    /// <summary>
    /// Names the latest class of the family, the one JSON of every version is labelled with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DeserializationProxyAttribute : Attribute
    {
        public DeserializationProxyAttribute(Type proxyType)
        {
            ProxyType = proxyType;
        }

        public Type ProxyType { get; }
    }
}

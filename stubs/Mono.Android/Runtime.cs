// Stand-in for Android.Runtime of Mono.Android (JNI plumbing and binding attributes) and the framework's Android.Resource ids.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On a phone this copies the app's final resource ids into its library assemblies' Resource classes.
        /// Here the app and its libraries are built with their final ids already, so there is nothing to copy;
        /// it only records that the ids were settled.
        /// </summary>
        public static void UpdateIdValues() { IdsUpdated = true; }
        public static bool IdsUpdated { get; private set; }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed partial class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
        }
    }
}

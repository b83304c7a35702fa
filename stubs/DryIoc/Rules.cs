// Stands in for DryIoc's container rules (Rules, Made, FactoryMethod, IfAlreadyRegistered): an
// immutable set of settings that the Prism container (Prism.DryIoc.Forms) reads and obeys.
namespace DryIoc
{
    public enum IfAlreadyRegistered { AppendNotKeyed, Throw, Keep, Replace, AppendNewImplementation }

    /// <summary>How a factory picks the constructor of the type it creates.</summary>
    public sealed class FactoryMethodSelector
    {
        internal FactoryMethodSelector(bool resolvableArgumentsOnly) { ResolvableArgumentsOnly = resolvableArgumentsOnly; }

        /// <summary>True: the constructor with the most parameters that can all be resolved (or
        /// have defaults); false: the single public constructor with the most parameters.</summary>
        public bool ResolvableArgumentsOnly { get; }
    }

    public static class FactoryMethod
    {
        public static readonly FactoryMethodSelector ConstructorWithResolvableArguments = new FactoryMethodSelector(true);
        public static readonly FactoryMethodSelector Default = new FactoryMethodSelector(false);
    }

    public sealed class Made
    {
        private Made(FactoryMethodSelector factoryMethod) { FactoryMethod = factoryMethod; }

        public FactoryMethodSelector FactoryMethod { get; }

        public static Made Of(FactoryMethodSelector factoryMethod) => new Made(factoryMethod);
    }

    public sealed class Rules
    {
        public static readonly Rules Default = new Rules();

        public bool AutoConcreteTypeResolution { get; private set; }
        public FactoryMethodSelector FactoryMethod { get; private set; } = DryIoc.FactoryMethod.Default;
        public IfAlreadyRegistered DefaultIfAlreadyRegistered { get; private set; } = IfAlreadyRegistered.AppendNotKeyed;
        public bool TrackingDisposableTransients { get; private set; }

        private Rules Copy() => (Rules)MemberwiseClone();

        public Rules WithAutoConcreteTypeResolution() { var r = Copy(); r.AutoConcreteTypeResolution = true; return r; }

        public Rules With(Made made) { var r = Copy(); r.FactoryMethod = made?.FactoryMethod ?? r.FactoryMethod; return r; }

        public Rules WithDefaultIfAlreadyRegistered(IfAlreadyRegistered rule) { var r = Copy(); r.DefaultIfAlreadyRegistered = rule; return r; }

        public Rules WithTrackingDisposableTransients() { var r = Copy(); r.TrackingDisposableTransients = true; return r; }
    }
}

using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// Chooses the registry artifact for a record.
    /// </summary>
    /// <typeparam name="T">Record value type</typeparam>
    /// <typeparam name="S">Schema type</typeparam>
    public interface IArtifactReferenceResolverStrategy<T, S>
    {
        /// <summary>
        /// Returns the artifact reference for the record and its schema.
        /// </summary>
        IArtifactReference? ResolveArtifactReference(IRecord<T>? data, IParsedSchema<S>? schema);

        /// <summary>
        /// Whether the strategy needs the record's schema.
        /// </summary>
        bool LoadSchema { get; }
    }
}

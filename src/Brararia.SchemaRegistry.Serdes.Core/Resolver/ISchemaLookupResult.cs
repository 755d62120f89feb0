using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// A resolved schema together with the registry artifact it was resolved to.
    /// </summary>
    public interface ISchemaLookupResult<S>
    {
        /// <summary>
        /// The parsed schema; may be null.
        /// </summary>
        IParsedSchema<S>? ParsedSchema { get; }

        /// <summary>
        /// The full reference of the artifact version in the registry.
        /// </summary>
        IArtifactReference Artifact { get; }
    }
}

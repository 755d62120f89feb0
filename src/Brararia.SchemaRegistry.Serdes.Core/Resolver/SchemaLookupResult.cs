/*
 * Mutable result pairing an optional parsed schema with the artifact reference it resolved to.
 */
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    internal class SchemaLookupResult<S> : ISchemaLookupResult<S>
    {
        public IParsedSchema<S>? ParsedSchema { get; set; }
        public IArtifactReference Artifact { get; set; }
    }
}

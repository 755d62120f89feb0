using System;
using Avro;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.Avro
{
    /// <summary>
    /// This strategy is only intended to be used with Avro schemas which don't carry a version number.
    ///
    /// WARNING: If applications subscribe to multiple topics that utilize this strategy with different Avro schemas,
    /// the consuming application will need to more carefully maintain schemas to ensure they are all compatible
    /// with each other, or else be constantly hot-swapping Avro schemas in the deserializer between consuming different topics.
    /// Instead, consider using a different artifact version strategy or avoiding multi-topic subscriptions.
    /// </summary>
    public class RecordIdStrategy<T> : IArtifactReferenceResolverStrategy<T, Schema>
    {
        /// <summary>
        /// The schema must be loaded because the artifact id is taken from it.
        /// </summary>
        public bool LoadSchema => true;

        public IArtifactReference ResolveArtifactReference(IRecord<T> data, IParsedSchema<Schema> schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));

            // Only record and enum schemas have a name usable as an id; fixed schemas are also
            // named but are rejected here.
            if(!(schema.Schema is NamedSchema ns) || (!(ns is RecordSchema) && !(ns is EnumSchema)))
                throw new SerializationException($"RecordIdStrategy must only be used with an Avro record or enum schema");

            // Name is the simple name and Namespace the group, e.g. "com.acme.User" gives group
            // "com.acme" and artifact "User".
            var artifactId = ns.Name;
            var groupId = ns.Namespace;

            // Schemas without a namespace fall into group "default"; the remaining fields are left
            // null so no version is pinned.
            return new ArtifactReference(
                string.IsNullOrEmpty(groupId) ? "default" : groupId,
                artifactId,
                null,
                null,
                null,
                null);
        }
    }
}

/*
 * Builds an artifact reference directly from the record's destination name. The name becomes the
 * artifact id in group "default", and the version and ids are left null. BrarariaTopicIdStrategy
 * calls this when it has no mappings.
 */
using System;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// An identifier strategy that uses the topic from the outbound metadata or inbound record.
    /// </summary>
    public class DestinationIdStrategy<T, S> : IArtifactReferenceResolverStrategy<T, S>
    {
        /// <inheritdoc/>
        public virtual IArtifactReference? ResolveArtifactReference(IRecord<T>? data, IParsedSchema<S>? schema)
        {
            // A null record and a record without metadata are handled alike; both throw
            // ArgumentNullException naming data.
            var metadata = data?.Metadata;
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(data), "DestinationIdStrategy requires metadata to be non-null");
            }

            var destinationName = metadata.DestinationName;
            // Empty strings are rejected as well as null, but a name of only whitespace passes.
            if (string.IsNullOrEmpty(destinationName))
            {
                throw new ArgumentException("DestinationIdStrategy requires destination name to be non-null and non-empty", nameof(data));
            }

            // Example: the destination "orders/created" gives GroupId "default" and ArtifactId
            // "orders/created".
            return new ArtifactReference(
                groupId: "default",
                artifactId: destinationName!);
        }

        /// <inheritdoc/>
        public bool LoadSchema => false;
    }
}

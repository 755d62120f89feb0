using System;
using System.Collections.Generic;
using System.Linq;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// An identifier strategy that uses the topic from the outbound metadata or inbound record
    /// to match with a list of mappings. If mapping fails, this strategy delegates to its
    /// superclass, which is <see cref="DestinationIdStrategy{T,S}"/>.
    /// </summary>
    public class BrarariaTopicIdStrategy<T, S> : DestinationIdStrategy<T, S>
    {
        /// <summary>
        /// This is a snapshot copied in the constructor. Changes made to the profile afterwards are
        /// not seen by this strategy.
        /// </summary>
        private readonly IReadOnlyList<IBrarariaTopicArtifactMapping>? _mappings;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrarariaTopicIdStrategy{T,S}"/> class using the default constructor.
        /// </summary>
        public BrarariaTopicIdStrategy() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrarariaTopicIdStrategy{T,S}"/> class supplying custom mappings.
        /// </summary>
        /// <param name="topicProfile">The topic profile mapping from topic expressions to schemas.</param>
        public BrarariaTopicIdStrategy(IBrarariaTopicProfile? topicProfile)
        {
            // With no profile, _mappings stays null and every call falls back to the
            // destination-name strategy.
            _mappings = topicProfile?.Mappings;
        }

        /// <inheritdoc/>
        public override IArtifactReference? ResolveArtifactReference(IRecord<T>? data, IParsedSchema<S>? schema)
        {
            // The fallback applies only when there is no profile. An empty profile instead fails
            // below for every destination.
            if (_mappings == null)
            {
                return base.ResolveArtifactReference(data, schema);
            }

            var metadata = data?.Metadata;
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(data), "BrarariaTopicIdStrategy requires metadata to be non-null");
            }

            var destination = metadata.DestinationName;
            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentException("BrarariaTopicIdStrategy requires destination name to be non-null and non-empty", nameof(data));
            }

            // Mappings are tested in profile order and the first match wins. A mapping with a null
            // reference counts as no match here.
            var candidate = _mappings.FirstOrDefault(mapping => mapping.Match(destination))?.ArtifactReference;
            if (candidate == null)
            {
                // This throws without a parameter name. It is not turned into a destination-based
                // fallback.
                throw new ArgumentException("BrarariaTopicIdStrategy failed to match destination=" + destination + " with an artifact");
            }

            return candidate;
        }
    }
}

using System.Collections.Generic;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// An ordered list of topic expression to artifact mappings.
    /// </summary>
    public interface IBrarariaTopicProfile
    {
        /// <summary>
        /// The mappings, in the order they are tried.
        /// </summary>
        IReadOnlyList<IBrarariaTopicArtifactMapping> Mappings { get; }
    }
}

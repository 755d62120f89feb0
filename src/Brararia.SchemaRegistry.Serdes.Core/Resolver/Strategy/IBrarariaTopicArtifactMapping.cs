namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// Maps a topic expression with * and > wildcards to an artifact.
    /// </summary>
    public interface IBrarariaTopicArtifactMapping
    {
        /// <summary>Gets the artifact reference.</summary>
        IArtifactReference? ArtifactReference { get; }

        /// <summary>Gets the topic expression.</summary>
        string? TopicExpression { get; }

        /// <summary>
        /// Whether the destination name matches the topic expression.
        /// </summary>
        bool Match(string destinationName);
    }
}

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// Identifies an artifact version in the registry; any part may be unknown.
    /// </summary>
    public interface IArtifactReference
    {
        /// <summary>Gets the group identifier.</summary>
        string? GroupId { get; }
        /// <summary>Gets the artifact identifier.</summary>
        string? ArtifactId { get; }
        /// <summary>Gets the version.</summary>
        string? Version { get; }
        /// <summary>Gets the global identifier.</summary>
        long? GlobalId { get; }
        /// <summary>Gets the content identifier.</summary>
        long? ContentId { get; }
        /// <summary>Gets the name.</summary>
        string? Name { get; }
    }
}

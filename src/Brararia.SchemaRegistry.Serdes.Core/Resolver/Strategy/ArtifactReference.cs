namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// An immutable representation of a maven-style artifact reference.
    /// </summary>
    public class ArtifactReference : IArtifactReference
    {
        /// <summary>
        /// Gets the group identifier.
        /// </summary>
        public string? GroupId { get; }

        /// <summary>
        /// Gets the artifact identifier.
        /// </summary>
        public string? ArtifactId { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string? Version { get; }

        /// <summary>
        /// Gets the global identifier.
        /// </summary>
        public long? GlobalId { get; }

        /// <summary>
        /// Gets the content identifier.
        /// </summary>
        public long? ContentId { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string? Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactReference"/> class.
        /// </summary>
        /// <param name="groupId">The group ID.</param>
        /// <param name="artifactId">The artifact ID.</param>
        /// <param name="version">The version.</param>
        /// <param name="globalId">The global ID.</param>
        /// <param name="contentId">The content ID.</param>
        /// <param name="name">The name.</param>
        public ArtifactReference(string? groupId = null, string? artifactId = null, string? version = null, long? globalId = null, long? contentId = null, string? name = null)
        {
            // All values are kept as given. No part is defaulted, so GroupId stays null unless the
            // caller passes one.
            GroupId = groupId;
            ArtifactId = artifactId;
            Version = version;
            GlobalId = globalId;
            ContentId = contentId;
            Name = name;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"ArtifactReference(GroupId={GroupId}, ArtifactId={ArtifactId}, Version={Version}, GlobalId={GlobalId}, ContentId={ContentId}, Name={Name})";
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // Equality uses every field, including GlobalId, ContentId and Name. A reference
            // carrying only a GlobalId is therefore not equal to one with the same group and
            // artifact.
            return obj is ArtifactReference that &&
                   GroupId == that.GroupId &&
                   ArtifactId == that.ArtifactId &&
                   Version == that.Version &&
                   GlobalId == that.GlobalId &&
                   ContentId == that.ContentId &&
                   Name == that.Name;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes the same six fields that Equals compares, in the same order, so equal
            // references hash alike.
            int result = 1;
            result = 31 * result + (GroupId == null ? 0 : GroupId.GetHashCode());
            result = 31 * result + (ArtifactId == null ? 0 : ArtifactId.GetHashCode());
            result = 31 * result + (Version == null ? 0 : Version!.GetHashCode());
            // A null GlobalId or ContentId contributes 0, like a null string. This keeps "absent"
            // values stable in the hash.
            result = 31 * result + (!GlobalId.HasValue ? 0 : GlobalId.GetHashCode());
            result = 31 * result + (!ContentId.HasValue ? 0 : ContentId.GetHashCode());
            result = 31 * result + (Name == null ? 0 : Name.GetHashCode());
            return result;
        }
    }
}

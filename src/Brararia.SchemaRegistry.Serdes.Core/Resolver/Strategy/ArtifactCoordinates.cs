/*
 * Value object naming an artifact by group, artifact id and version, with equality and hashing
 * over exactly those three fields. It leaves out ArtifactReference's global id, content id and
 * name, so two references that differ only in those give equal coordinates.
 */
namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    internal class ArtifactCoordinates
    {
        internal const string DefaultGroupId = "default";

        /// <summary>
        /// The null-forgiving operators only silence the compiler; null fields from the reference
        /// are stored as they are.
        /// </summary>
        internal ArtifactCoordinates(IArtifactReference reference)
            : this(reference.GroupId!, reference.ArtifactId!, reference.Version!)
        {
        }

        internal ArtifactCoordinates(string? groupId = null, string? artifactId = null, string? version = null)
        {
            GroupId = groupId;
            ArtifactId = artifactId;
            Version = version;
        }

        internal string? GroupId { get; }
        internal string? ArtifactId { get; }
        internal string? Version { get; }

        public override string ToString()
        {
            return $"ArtifactCoordinates(GroupId={GroupId}, ArtifactId={ArtifactId}, Version={Version})";
        }

        public override bool Equals(object? obj)
        {
            // String == is ordinal and case-sensitive, and two nulls count as equal.
            return obj is ArtifactCoordinates that &&
                   GroupId == that.GroupId &&
                   ArtifactId == that.ArtifactId &&
                   Version == that.Version;
        }

        public override int GetHashCode()
        {
            var result = 1;
            // Same scheme as ArtifactReference: multiply by 31 and add each field's hash, with 0
            // for null. Example: all three null gives 31*31*31 = 29791.
            result = 31 * result + (GroupId == null ? 0 : GroupId.GetHashCode());
            result = 31 * result + (ArtifactId == null ? 0 : ArtifactId.GetHashCode());
            result = 31 * result + (Version == null ? 0 : Version!.GetHashCode());
            return result;
        }
    }
}

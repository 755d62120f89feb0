using Brararia.SchemaRegistry.Serdes.Core.Resolver;

namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// Configuration keys of the serializers and deserializers: the resolver's keys plus the
    /// serde ones. The constructor is protected so format-specific key classes can extend it.
    /// </summary>
    public class SerdePropertyKeys : SchemaResolverPropertyKeys
    {
        /// <summary>
        /// Which headers the serializer writes the content id to: a <see cref="SchemaHeaderId"/>,
        /// its name as a string, or a HashSet of them. Default: SchemaId.
        /// </summary>
        public const string SchemaHeaderIdentifiers = "brararia.registry.schema-header-identifiers";

        protected SerdePropertyKeys()
        {
        }
    }
}

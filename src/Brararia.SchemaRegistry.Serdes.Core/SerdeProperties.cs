using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;

namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// Settings of the serializers and deserializers: the resolver's settings plus the serde ones.
    /// Format-specific settings extend it through GetDefaults and LoadFromConfig.
    /// </summary>
    public class SerdeProperties : SchemaResolverProperties
    {
        protected SerdeProperties(IDictionary<string, object?> configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Reads the settings, filling in defaults for absent keys.
        /// </summary>
        public static new SerdeProperties FromDictionary(IDictionary<string, object?> configuration)
        {
            var props = new SerdeProperties(configuration);
            props.Initialize();
            return props;
        }

        /// <summary>
        /// The headers the serializer writes the content id to; never empty.
        /// </summary>
        public HashSet<SchemaHeaderId> SchemaHeaderIdentifiers { get; private set; } = new HashSet<SchemaHeaderId>();

        protected override IDictionary<string, object?> GetDefaults()
        {
            IDictionary<string, object?> defaults = base.GetDefaults();
            defaults[SerdePropertyKeys.SchemaHeaderIdentifiers] = SchemaHeaderId.SchemaId;
            return defaults;
        }

        protected override void LoadFromConfig()
        {
            base.LoadFromConfig();
            SchemaHeaderIdentifiers = GetEnumHashSet<SchemaHeaderId>(SerdePropertyKeys.SchemaHeaderIdentifiers);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// Deserializes payloads with the schema whose content id the message headers carry.
    /// </summary>
    /// <typeparam name="S">Schema type</typeparam>
    /// <typeparam name="T">Value type</typeparam>
    public abstract class AbstractDeserializer<S, T> : AbstractSerde<S, T>, IAsyncDeserializer<T>
    {
        /// <summary>
        /// Reads the content id from the headers (long or string form), resolves its schema and
        /// decodes the payload with it.
        /// </summary>
        /// <exception cref="SerializationException">no content id header, or the schema cannot be resolved</exception>
        public async Task<T> DeserializeAsync(string destinationName, ReadOnlyMemory<byte> payload, IDictionary<string, object>? headers = null, CancellationToken token = default)
        {
            var metadata = new Metadata(destinationName, headers);
            var reference = new ArtifactReference(contentId: ReadContentId(metadata.Headers));
            ISchemaLookupResult<S> lookup = await Resolver.ResolveSchemaAsync(reference, token);
            return await DeserializePayload(lookup, payload, metadata, token);
        }

        /// <summary>
        /// Decodes the payload with the resolved schema.
        /// </summary>
        protected abstract ValueTask<T> DeserializePayload(ISchemaLookupResult<S> schemaLookup, ReadOnlyMemory<byte> payload, IMetadata metadata, CancellationToken token);

        private static long ReadContentId(IDictionary<string, object> headers)
        {
            if (headers.TryGetValue(SerdeHeaders.SchemaId, out var value) && value is long id)
            {
                return id;
            }
            if (headers.TryGetValue(SerdeHeaders.SchemaIdString, out var text) && long.TryParse(text as string, out id))
            {
                return id;
            }
            throw new SerializationException($"Message has no schema content id in header {SerdeHeaders.SchemaId} or {SerdeHeaders.SchemaIdString}");
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// Serializes values with a schema resolved through the registry, and writes the schema's
    /// content id into the message headers.
    /// </summary>
    /// <typeparam name="S">Schema type</typeparam>
    /// <typeparam name="T">Value type</typeparam>
    public abstract class AbstractSerializer<S, T> : AbstractSerde<S, T>, IAsyncSerializer<T>
    {
        /// <summary>
        /// Resolves the schema for the value on the destination, writes the payload and then the
        /// headers. Headers are written only into a dictionary the caller passed.
        /// </summary>
        public async Task<byte[]> SerializeAsync(string destinationName, T obj, IDictionary<string, object>? headers = null, CancellationToken token = default)
        {
            var record = new Record<T>(new Metadata(destinationName, headers), obj);
            ISchemaLookupResult<S> lookup = await Resolver.ResolveSchemaAsync(record, token);
            using (var stream = new MemoryStream())
            {
                await SerializePayload(record, lookup, stream, token);
                HandleHeaders(record, lookup);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the value encoded with the resolved schema.
        /// </summary>
        protected abstract ValueTask SerializePayload(IRecord<T> record, ISchemaLookupResult<S> schemaLookup, Stream outputStream, CancellationToken token);

        /// <summary>
        /// Writes the content id under each header the SchemaHeaderIdentifiers setting names.
        /// </summary>
        protected virtual void HandleHeaders(IRecord<T> record, ISchemaLookupResult<S> lookup)
        {
            long contentId = lookup.Artifact.ContentId ?? throw new SerializationException($"Resolved artifact has no content id: {lookup.Artifact}");
            if (Properties.SchemaHeaderIdentifiers.Contains(SchemaHeaderId.SchemaId))
            {
                record.Metadata.Headers[SerdeHeaders.SchemaId] = contentId;
            }
            if (Properties.SchemaHeaderIdentifiers.Contains(SchemaHeaderId.SchemaIdString))
            {
                record.Metadata.Headers[SerdeHeaders.SchemaIdString] = contentId.ToString();
            }
        }
    }
}

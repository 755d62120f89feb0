/*
 * Writes objects of type T as Avro to an output stream under a schema found by the base
 * serializer's lookup, and stamps the message header with the encoding used. Configure must run
 * first to install the Avro schema parser and fix the encoding. SerializePayload picks a datum
 * writer from the runtime type of the record value and an encoder from the configured encoding.
 * HandleHeaders records that same encoding so AvroDeserializer can decode the message even under
 * different settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avro;
using Avro.Generic;
using Avro.IO;
using Avro.Specific;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.Avro
{
    /// <summary>
    /// Serializes a dotnet object to a byte array
    /// </summary>
    public class AvroSerializer<T> : AbstractSerializer<Schema, T>
    {
        private AvroProperties.AvroEncoding _encoding;

        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new AvroSchemaParser<T>());

            AvroProperties avroProperties = AvroProperties.FromDictionary(properties);
            _encoding = avroProperties.GetEncodingType();
        }

        /// <summary>
        /// Serialize a dotnet object to a byte array
        /// </summary>
        /// <param name="record">The record to be serialized.</param>
        /// <param name="schemaLookup">The lookup result for the schema of the record</param>
        /// <param name="outputStream">The stream where the serialized payload should be written to</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        protected override ValueTask SerializePayload(
            IRecord<T> record,
            ISchemaLookupResult<Schema> schemaLookup,
            Stream outputStream,
            CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();
                Schema schema = schemaLookup.ParsedSchema.Schema;
                DatumWriter<T> writer;
                // The choice follows the runtime value, not T: with T as object and a
                // GenericRecord value, the generic writer is used. Any other value, including
                // null, is rejected.
                if (record.Value is ISpecificRecord)
                    writer = new SpecificDatumWriter<T>(schema);
                else if (record.Value is GenericRecord)
                    writer = new GenericDatumWriter<T>(schema);
                else
                    throw new SerializationException(
                        $"Unsupported record type '{typeof(T)}'. Only {nameof(ISpecificRecord)} and {nameof(GenericRecord)} are supported.");

                Encoder encoder = CreateEncoder(schema, outputStream);
                writer.Write(record.Value, encoder);
                // Flushing pushes any bytes the encoder still buffers into outputStream before the
                // method returns.
                encoder.Flush();
                // All the work is synchronous, so an already-completed ValueTask is returned.
                return default;
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                // Rethrown unchanged so callers can tell cancellation from a failure.
                throw;
            }
            catch (Exception e)
            {
                throw new SerializationException("Failed to serialize object", e);
            }
        }

        private Encoder CreateEncoder(Schema schema, Stream outputStream)
        {
            switch (_encoding)
            {
                case AvroProperties.AvroEncoding.Binary:
                    return new BinaryEncoder(outputStream);
                case AvroProperties.AvroEncoding.Json:
                    return new JsonEncoder(schema, outputStream);
                default:
                    throw new System.InvalidOperationException($"Expecting encoding to be an {nameof(AvroProperties.AvroEncoding)} but got {_encoding}");
            }
        }

        protected override void HandleHeaders(IRecord<T> record, ISchemaLookupResult<Schema> lookup)
        {
            base.HandleHeaders(record, lookup);

            // Without a headers dictionary the header is skipped, and the reader then falls back
            // to its configured encoding. An existing value under the key is overwritten.
            if (record.Metadata.Headers != null)
            {
                record.Metadata.Headers[AvroHeaders.EncodingType] = 
                    AvroProperties.AvroEncodingToHeaderValue(_encoding);
            }
        }
    }
}

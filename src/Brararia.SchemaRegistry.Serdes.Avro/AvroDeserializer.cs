/*
 * Turns Avro payload bytes back into objects of type T, using the schema already found by the base
 * deserializer's lookup. Configure must run first: it installs the Avro schema parser and fixes
 * the record type and default encoding that later calls read. For each message, DeserializePayload
 * takes the encoding from the message header when there is one, else the configured one. It then
 * pairs a datum reader chosen by record type with a decoder chosen by encoding. Any failure inside
 * the read is wrapped in a SerializationException.
 */
using System;
using System.Buffers;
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
    /// Deserializes a dotnet object from a byte array
    /// </summary>
    public class AvroDeserializer<T> : AbstractDeserializer<Schema, T>
    {
        /// <summary>
        /// Configured encoding, used only when a message carries no encoding header.
        /// </summary>
        private AvroProperties.AvroEncoding _encoding;
        private AvroProperties.AvroRecordType _recordType;

        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new AvroSchemaParser<T>());

            AvroProperties avroProperties = AvroProperties.FromDictionary(properties);
            _encoding = avroProperties.GetEncodingType();

            // T decides the record type when it can: any ISpecificRecord implementer reads as
            // specific, and exactly GenericRecord reads as generic. Only for other T, such as
            // object, does the configured value (GenericRecord by default) apply.
            if (typeof(ISpecificRecord).IsAssignableFrom(typeof(T)))
            {
                _recordType = AvroProperties.AvroRecordType.SpecificRecord;
            }
            else if (typeof(GenericRecord) == typeof(T))
            {
                _recordType = AvroProperties.AvroRecordType.GenericRecord;
            }
            else
            {
                _recordType = avroProperties.GetRecordType();
            }
        }

        /// <summary>
        /// Deserialize valid Avro-encoded payload from a byte array to a .Net object
        /// </summary>
        /// <param name="payload">serialized Avro-encoded payload bytes</param>
        /// <param name="metadata">The message metadata for the serialized message</param>
        protected override ValueTask<T> DeserializePayload(
            ISchemaLookupResult<Schema> schemaLookup, 
            ReadOnlyMemory<byte> payload, 
            IMetadata metadata, 
            CancellationToken token)
        {
            // Checked once, before the try, so cancellation surfaces as OperationCanceledException
            // rather than as a wrapped serialization error.
            token.ThrowIfCancellationRequested();
            Schema schema = schemaLookup.ParsedSchema.Schema;

            // The header value wins over configuration, so a message written as JSON decodes
            // correctly even when this deserializer is configured for Binary.
            AvroProperties.AvroEncoding encoding = GetAvroEncodingFromHeaders(metadata.Headers, _encoding);
            
            try
            {
                DatumReader<T> reader = CreateDatumReader(schema);
                Decoder decoder = CreateDecoder(schema, payload, encoding);
                // The same schema serves as both writer and reader schema, so no resolution
                // between schema versions takes place.
                return new ValueTask<T>(reader.Read(default, decoder));
            }
            catch (System.Exception e)
            {
                throw new SerializationException("Avro failed to deserialize bytes", e);
            }
        }

        private DatumReader<T> CreateDatumReader(Schema schema)
        {
            switch (_recordType)
            {
                case AvroProperties.AvroRecordType.GenericRecord:
                    return new GenericDatumReader<T>(schema, schema);
                case AvroProperties.AvroRecordType.SpecificRecord:
                    return new SpecificDatumReader<T>(schema, schema);
                default:
                    throw new System.InvalidOperationException($"Expecting record type to be an {nameof(AvroProperties.AvroRecordType)} but got {_recordType}");
            }
        }

        /// <summary>
        /// Returns the fallback when headers are null, the key is absent or its value is null. A
        /// string value must match an encoding-map key exactly, so "JSON" selects Json while "json"
        /// throws; a value that is not a string also throws.
        /// </summary>
        private static AvroProperties.AvroEncoding GetAvroEncodingFromHeaders(IDictionary<string, object> headers, AvroProperties.AvroEncoding fallback)
        {
            if (headers != null 
                && headers.TryGetValue(AvroHeaders.EncodingType, out var value)
                && value != null)
            {
                if (value is string s)
                {
                    if (AvroProperties.TryGetAvroEncodingFromHeaderValue(s, out var encoding))
                        return encoding;
                    throw new SerializationException($"Expected header key \"{AvroHeaders.EncodingType}\" " +
                                                        $"to be an enum value in {nameof(AvroProperties.AvroEncoding)}, but was {s}");
                }
                else
                {
                    throw new SerializationException($"Header key \"{AvroHeaders.EncodingType}\""+
                                                     " is required to be a String");
                }
            }

            return fallback;
        }

        private static Decoder CreateDecoder(Schema schema, ReadOnlyMemory<byte> payload, AvroProperties.AvroEncoding encoding)
        {
            switch (encoding)
            {
                case AvroProperties.AvroEncoding.Binary:
                    // ToArray copies the payload into a new array for the MemoryStream; the JSON
                    // decoder also needs the schema to read the text.
                    return new BinaryDecoder(new MemoryStream(payload.ToArray()));
                case AvroProperties.AvroEncoding.Json:
                    return new JsonDecoder(schema, new MemoryStream(payload.ToArray()));
                default:
                    throw new System.InvalidOperationException($"Expecting encoding to be an {nameof(AvroProperties.AvroEncoding)} but got {encoding}");
            }
        }
    }
}

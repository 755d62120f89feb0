/*
 * Supplies Avro schemas to the serdes in two ways. Parse turns raw UTF-8 schema bytes into a
 * parsed Schema, and GetSchemaFromData takes the schema carried by a specific or generic record
 * value. Both return the schema paired with its bytes and report failures as
 * SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Generic;
using Avro.Specific;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.Avro
{
    public class AvroSchemaParser<T> : ISchemaParser<Schema>, ISchemaDataReader<Schema, T>
    {
        public string ArtifactType => "AVRO";

        public IParsedSchema<Schema> Parse(byte[] rawSchema, IDictionary<string, byte[]> references = null)
        {
            try
            {
                var schemaString = System.Text.Encoding.UTF8.GetString(rawSchema);
                // Empty or whitespace-only text, such as a zero-length array, is rejected before
                // Avro's parser sees it.
                if(string.IsNullOrWhiteSpace(schemaString)) 
                    throw new SerializationException("Failed to parse AVRO Schema: invalid AVRO format");

                var schema = Schema.Parse(schemaString);
                return new ParsedSchema<Schema>(rawSchema, schema);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SerializationException($"Failed to parse AVRO Schema: invalid AVRO format", e);
            }
        }

        public IParsedSchema<Schema> GetSchemaFromData(IRecord<T> record)
        {
            if (record == null)
                throw new ArgumentNullException(nameof(record));

            Schema schema;
            if (record.Value is ISpecificRecord sRecord)
                schema = sRecord.Schema;
            else if (record.Value is GenericRecord gRecord)
                schema = gRecord.Schema;
            else
                throw new SerializationException(
                    $"Unsupported record type '{typeof(T)}'. Only {nameof(ISpecificRecord)} and {nameof(GenericRecord)} are supported.");

            // The bytes come from the schema's own text form, so they may differ from the source
            // text the schema was first written in.
            return new ParsedSchema<Schema>(Encoding.UTF8.GetBytes(schema.ToString()), schema);
        }
    }
}

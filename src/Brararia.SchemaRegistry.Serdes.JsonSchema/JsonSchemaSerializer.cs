/*
 * Turns a record's value into UTF-8 JSON with System.Text.Json, can check that text against the
 * resolved schema, and writes the bytes to the output stream. Configure must run first, because it
 * installs the JSON schema parser and reads the validation flag from the same properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.SchemaRegistry.Serdes.JsonSchema.Model;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    /// <summary>
    /// Serializes a value (such as a JsonNode) to UTF-8 JSON, validated against its schema.
    /// </summary>
    public class JsonSchemaSerializer<T> : AbstractSerializer<JsonSchemaModel, T>
    {
        private bool _validateSchema;

        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new JsonSchemaParser());
            // The flag defaults to true when the key is absent, so validation is skipped only if
            // the configuration sets it to false.
            _validateSchema = JsonSchemaProperties.FromDictionary(properties).ValidateSchema;
        }

        /// <summary>
        /// Writes the value as JSON.
        /// </summary>
        /// <exception cref="JsonSchemaValidationException">validation is on and the value does
        /// not match the schema</exception>
        protected override ValueTask SerializePayload(
            IRecord<T> record,
            ISchemaLookupResult<JsonSchemaModel> schemaLookup,
            Stream outputStream,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            string json;
            try
            {
                json = JsonSerializer.Serialize(record.Value);
            }
            catch (Exception e)
            {
                throw new SerializationException("Failed to serialize object", e);
            }

            // The serialized text is what gets validated, so the schema checks exactly what will
            // be written, and a failed check throws before any byte reaches the stream.
            if (_validateSchema)
            {
                JsonSchemaValidationException.ThrowIfInvalid(schemaLookup.ParsedSchema.Schema, json);
            }
            outputStream.Write(Encoding.UTF8.GetBytes(json));
            return default;
        }
    }
}

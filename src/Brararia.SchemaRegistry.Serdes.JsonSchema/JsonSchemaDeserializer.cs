using System;
using System.Collections.Generic;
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
    /// Deserializes UTF-8 JSON to a value (such as a JsonNode), validated against the schema
    /// whose id the headers carry.
    /// </summary>
    public class JsonSchemaDeserializer<T> : AbstractDeserializer<JsonSchemaModel, T>
    {
        private bool _validateSchema;

        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new JsonSchemaParser());
            _validateSchema = JsonSchemaProperties.FromDictionary(properties).ValidateSchema;
        }

        /// <summary>
        /// Reads the payload as JSON.
        /// </summary>
        /// <exception cref="JsonSchemaValidationException">validation is on and the payload does
        /// not match the schema</exception>
        protected override ValueTask<T> DeserializePayload(
            ISchemaLookupResult<JsonSchemaModel> schemaLookup,
            ReadOnlyMemory<byte> payload,
            IMetadata metadata,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            T value;
            try
            {
                // Parsed before validation, so malformed JSON fails here as a plain
                // SerializationException rather than as a validation failure.
                value = JsonSerializer.Deserialize<T>(payload.Span);
            }
            catch (Exception e)
            {
                throw new SerializationException("Failed to deserialize JSON payload", e);
            }

            if (_validateSchema)
            {
                JsonSchemaValidationException.ThrowIfInvalid(schemaLookup.ParsedSchema.Schema, Encoding.UTF8.GetString(payload.Span));
            }
            return new ValueTask<T>(value);
        }
    }
}

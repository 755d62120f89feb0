using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.JsonSchema.Model;
using Brararia.Serdes;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    /// <summary>
    /// Parses JSON schemas with NJsonSchema. JSON values carry no schema of their own, so the
    /// serializer's schema comes from the registry or from the configured schema location.
    /// </summary>
    public class JsonSchemaParser : ISchemaParser<JsonSchemaModel>, ISchemaLocationReader<JsonSchemaModel>
    {
        /// <summary>
        /// The registry artifact type of JSON schemas.
        /// </summary>
        public string ArtifactType => "JSON";

        /// <summary>
        /// The references argument is not consulted; the schema must be self-contained.
        /// </summary>
        public IParsedSchema<JsonSchemaModel> Parse(byte[] rawSchema, IDictionary<string, byte[]> references = null)
        {
            return ParseAt(rawSchema, null);
        }

        /// <summary>
        /// Reads the schema file; the raw bytes stay as read, since the registry is searched with
        /// them.
        /// </summary>
        public IParsedSchema<JsonSchemaModel> GetSchemaFromLocation(string location)
        {
            return ParseAt(File.ReadAllBytes(location), location);
        }

        /// <summary>
        /// A document path lets relative file references resolve against the schema file.
        /// </summary>
        private static IParsedSchema<JsonSchemaModel> ParseAt(byte[] rawSchema, string documentPath)
        {
            try
            {
                // NJsonSchema reads schemas only asynchronously, while parsers are synchronous.
                NJsonSchema.JsonSchema schema = NJsonSchema.JsonSchema
                    .FromJsonAsync(Encoding.UTF8.GetString(rawSchema), documentPath)
                    .GetAwaiter().GetResult();
                return new ParsedSchema<JsonSchemaModel>(rawSchema, new JsonSchemaModel(schema, new NJsonSchemaValidator()));
            }
            catch (Exception e)
            {
                throw new SerializationException("Failed to parse JSON Schema", e);
            }
        }
    }
}

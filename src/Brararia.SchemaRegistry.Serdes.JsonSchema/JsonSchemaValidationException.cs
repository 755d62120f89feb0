using Brararia.SchemaRegistry.Serdes.JsonSchema.Model;
using Brararia.Serdes;
using System.Text.Json.Nodes;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    /// <summary>
    /// A payload that does not match its JSON schema. Its own type lets callers count validation
    /// failures apart from other serialization failures.
    /// </summary>
    public class JsonSchemaValidationException : SerializationException
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        public JsonSchemaValidationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Throws when the schema's validator reports any error; the message lists them all.
        /// </summary>
        internal static void ThrowIfInvalid(JsonSchemaModel schema, string json)
        {
            JsonArray errors = schema.Validator.Validate(schema, json);
            if (errors.Count > 0)
            {
                throw new JsonSchemaValidationException("JSON does not match its schema: " + errors.ToJsonString());
            }
        }
    }
}

/*
 * Adapts the NJsonSchema library to IJsonSchemaValidator: it casts the model's Context to an
 * NJsonSchema schema, validates the JSON text against it, and turns each validation error into a
 * JSON object in the returned array.
 */
using Brararia.SchemaRegistry.Serdes.JsonSchema.Model;
using System.Collections.Generic;
using NJsonSchema;
using System.Text.Json.Nodes;
using NJsonSchema.Validation;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    internal class NJsonSchemaValidator : IJsonSchemaValidator
    {
        public JsonArray Validate(JsonSchemaModel schema, string json)
        {
            // Context must be an NJsonSchema.JsonSchema, or this cast throws InvalidCastException.
            ICollection<ValidationError> errors = ((NJsonSchema.JsonSchema)schema.Context).Validate(json);
            if (errors.Count == 0)
            {
                return new JsonArray();
            }

            JsonArray result = new();
            foreach (var error in errors)
            {
                // A missing path falls back to the root "#" and a missing property to an empty
                // string; without line info, both line fields are JSON null.
                var entry = new JsonObject
                {
                    ["kind"] = error.Kind.ToString(),
                    ["path"] = error.Path ?? "#",
                    ["property"] = error.Property ?? "",
                    ["message"] = error.ToString(),
                    ["lineNumber"] = error.HasLineInfo ? error.LineNumber : null,
                    ["linePosition"] = error.HasLineInfo ? error.LinePosition : null
                };
                result.Add(entry);
            }
            return result;

        }
    }
}

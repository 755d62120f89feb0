/*
 * Validates JSON text against a schema model, returning the errors as a JSON array.
 */
using System.Text.Json.Nodes;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema.Model
{
    public interface IJsonSchemaValidator
    {
        JsonArray Validate(JsonSchemaModel schema, string json);
    }
}

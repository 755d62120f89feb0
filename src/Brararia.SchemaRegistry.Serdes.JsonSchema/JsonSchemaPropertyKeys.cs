using Brararia.SchemaRegistry.Serdes.Core;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    /// <summary>
    /// Constructor is protected; the class only holds the configuration key constants.
    /// </summary>
    public class JsonSchemaPropertyKeys : SerdePropertyKeys
    {
        protected JsonSchemaPropertyKeys()
        {
        }

        /// <summary>
        /// Whether the serializer and deserializer validate each payload against its schema
        /// (default true).
        /// </summary>
        public const string ValidateSchema = "brararia.jsonschema.validate-schema";
    }
}

using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema
{
    /// <summary>
    /// Settings of the JSON Schema serializer and deserializer: the serde settings plus
    /// <see cref="JsonSchemaPropertyKeys.ValidateSchema"/>.
    /// </summary>
    public class JsonSchemaProperties : SerdeProperties
    {
        protected JsonSchemaProperties(IDictionary<string, object> configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Reads the settings, filling in defaults for absent keys.
        /// </summary>
        public static new JsonSchemaProperties FromDictionary(IDictionary<string, object> configuration)
        {
            var props = new JsonSchemaProperties(configuration);
            props.Initialize();
            return props;
        }

        /// <summary>
        /// Whether payloads are validated against their schema.
        /// </summary>
        public bool ValidateSchema { get; private set; }

        /// <summary>
        /// Validation is on unless the configuration turns it off, as the tool only ever sets
        /// the key to false.
        /// </summary>
        protected override IDictionary<string, object> GetDefaults()
        {
            IDictionary<string, object> defaults = base.GetDefaults();
            defaults[JsonSchemaPropertyKeys.ValidateSchema] = true;
            return defaults;
        }

        protected override void LoadFromConfig()
        {
            base.LoadFromConfig();
            ValidateSchema = GetBoolean(JsonSchemaPropertyKeys.ValidateSchema);
        }
    }
}

/*
 * Pairs an untyped schema object with the validator that interprets it; NJsonSchemaValidator, for
 * one, casts Context to its own schema type.
 */
using System;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema.Model
{
    public class JsonSchemaModel
    {

        public object Context { get; }

        public IJsonSchemaValidator Validator { get; }


        public JsonSchemaModel(object context, IJsonSchemaValidator validator)
        {
            // Both arguments must be non-null.
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }
    }
}

/*
 * Holds a schema's raw bytes together with the schema object parsed from them, both set once.
 */
namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    public class ParsedSchema<S> : IParsedSchema<S>
    {
        public ParsedSchema(byte[] rawSchema, S schema)
        {
            RawSchema = rawSchema;
            Schema = schema;
        }

        public byte[] RawSchema { get; }

        public S Schema { get; }
    }
}

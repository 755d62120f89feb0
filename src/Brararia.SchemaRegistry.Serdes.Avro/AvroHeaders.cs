/*
 * Names the message header that carries the Avro encoding from serializer to deserializer.
 */
namespace Brararia.SchemaRegistry.Serdes.Avro
{
    public static class AvroHeaders
    {
        public const string EncodingType = "brararia.schema.avro.encoding";
    }
}

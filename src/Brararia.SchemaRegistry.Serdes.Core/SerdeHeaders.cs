namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// Names of the message headers that carry the schema's registry content id.
    /// </summary>
    public static class SerdeHeaders
    {
        /// <summary>
        /// The content id as a long.
        /// </summary>
        public const string SchemaId = "brararia.schema.id";

        /// <summary>
        /// The content id as a string, for transports whose headers hold only text.
        /// </summary>
        public const string SchemaIdString = "brararia.schema.id.string";
    }
}

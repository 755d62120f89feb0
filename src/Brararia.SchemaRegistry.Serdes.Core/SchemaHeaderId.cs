namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// The forms in which a serializer writes the schema's content id into the message headers.
    /// </summary>
    public enum SchemaHeaderId
    {
        /// <summary>
        /// The content id as a long, under <see cref="SerdeHeaders.SchemaId"/>.
        /// </summary>
        SchemaId,
        /// <summary>
        /// The content id as a decimal string, under <see cref="SerdeHeaders.SchemaIdString"/>.
        /// </summary>
        SchemaIdString
    }
}

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Data
{
    /// <summary>
    /// A value with the metadata of the message that carries it.
    /// </summary>
    public interface IRecord<T>
    {
        /// <summary>
        /// The message metadata.
        /// </summary>
        IMetadata Metadata { get; }

        /// <summary>
        /// The value; may be null.
        /// </summary>
        T Value { get; }
    }
}

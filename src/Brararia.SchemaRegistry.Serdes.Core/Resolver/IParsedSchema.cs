namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// A schema parsed from its raw bytes.
    /// </summary>
    public interface IParsedSchema<S>
    {
        /// <summary>
        /// The bytes the schema was parsed from.
        /// </summary>
        byte[] RawSchema { get; }

        /// <summary>
        /// The parsed schema.
        /// </summary>
        S Schema { get; }
    }
}

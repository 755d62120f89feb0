namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// A parser that can read the schema from a configured location.
    /// </summary>
    public interface ISchemaLocationReader<S>
    {
        /// <summary>
        /// Returns the schema found at the location, or null when there is none.
        /// </summary>
        IParsedSchema<S>? GetSchemaFromLocation(string location);
    }
}

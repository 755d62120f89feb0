using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// A parser that can take the schema from the record itself.
    /// </summary>
    public interface ISchemaDataReader<S, T>
    {
        /// <summary>
        /// Returns the schema that the record's value carries.
        /// </summary>
        IParsedSchema<S> GetSchemaFromData(IRecord<T> record);
    }
}

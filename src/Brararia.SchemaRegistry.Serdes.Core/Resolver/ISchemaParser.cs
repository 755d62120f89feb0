using System.Collections.Generic;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Parses raw schema bytes of one artifact type.
    /// </summary>
    public interface ISchemaParser<S>
    {
        /// <summary>
        /// The registry artifact type, such as "AVRO" or "JSON".
        /// </summary>
        string ArtifactType { get; }

        /// <summary>
        /// Parses a schema; references maps each reference name to the raw bytes of the schema it
        /// names.
        /// </summary>
        IParsedSchema<S> Parse(byte[] rawSchema, IDictionary<string, byte[]>? references = null);
    }
}

using System.Collections.Generic;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Data
{
    /// <summary>
    /// Metadata of a message: its destination and headers.
    /// </summary>
    public interface IMetadata
    {
        /// <summary>
        /// The destination (topic or queue) name.
        /// </summary>
        string DestinationName { get; }

        /// <summary>
        /// The message headers; never null.
        /// </summary>
        IDictionary<string, object> Headers { get; }
    }
}

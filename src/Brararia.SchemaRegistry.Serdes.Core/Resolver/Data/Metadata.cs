using System;
using System.Collections.Generic;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Data
{
    /// <summary>
    /// An immutable data holder of passed in <see cref="IMetadata"/>.
    /// </summary>
    internal class Metadata : IMetadata
    {
        internal Metadata(string destinationName, IDictionary<string, object> headers)
        {
            // A null destination is rejected here, but an empty one is accepted. The strategies
            // reject empty names later.
            DestinationName = destinationName ?? throw new ArgumentNullException(nameof(destinationName));
            // Null headers become an empty dictionary, so readers never need a null check.
            Headers = headers ?? new Dictionary<string, object>();
        }

        /// <inheritdoc/>
        public string DestinationName { get; }

        /// <inheritdoc/>
        public IDictionary<string, object> Headers { get; }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Cache of lookup results; the loader runs when no valid entry is held.
    /// </summary>
    internal interface IArtifactCache<S>
    {
        /// <summary>
        /// Returns the result held for the reference's content id, global id or coordinates.
        /// </summary>
        Task<ISchemaLookupResult<S>> GetArtifactAsync(IArtifactReference reference, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the result held for the schema text.
        /// </summary>
        Task<ISchemaLookupResult<S>> GetArtifactByContent(string content, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken = default);
    }
}

using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Resolves the schema of a record, or of an artifact reference, through the registry.
    /// </summary>
    /// <typeparam name="S">Schema type</typeparam>
    /// <typeparam name="T">Record value type</typeparam>
    public interface ISchemaResolver<S, T>
    {
        /// <summary>
        /// Parser used to read schemas from records and registry bytes.
        /// </summary>
        ISchemaParser<S> SchemaParser { get; set; }

        /// <summary>
        /// Resolves the schema of an artifact reference, such as a content id read from a message.
        /// </summary>
        ValueTask<ISchemaLookupResult<S>> ResolveSchemaAsync(IArtifactReference artifactReference, CancellationToken token = default);

        /// <summary>
        /// Resolves the schema to use for a record.
        /// </summary>
        ValueTask<ISchemaLookupResult<S>> ResolveSchemaAsync(IRecord<T> record, CancellationToken token = default);
    }
}

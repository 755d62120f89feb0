using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client
{
    /// <summary>
    /// The registry calls the schema resolver makes.
    /// </summary>
    internal interface ISchemaRegistryClient : IDisposable
    {
        /// <summary>
        /// Completes a partial reference (content id, global id or coordinates) from the registry.
        /// </summary>
        ValueTask<IArtifactReference> ResolveFullReference(IArtifactReference artifactReference, CancellationToken token);

        /// <summary>
        /// Finds the registered version whose content is the raw schema.
        /// </summary>
        ValueTask<IArtifactReference> ResolveFullReferenceByContent(byte[] rawSchema, string artifactType, string contentType, ArtifactCoordinates artifactReference, CancellationToken token);

        /// <summary>
        /// Lists the references of an artifact version.
        /// </summary>
        ValueTask<List<IArtifactReference>> ResolveSchemaReferences(ArtifactCoordinates coordinate, CancellationToken token);

        /// <summary>
        /// Reads the schema content of a reference.
        /// </summary>
        ValueTask<Stream> ResolveSchemaBytes(IArtifactReference exactReference, CancellationToken token);

        /// <summary>
        /// Registers the raw schema, applying ifExists when the artifact already exists.
        /// </summary>
        ValueTask<IArtifactReference> AutoRegister(byte[] rawSchema, string artifactType, string contentType, ArtifactCoordinates destination, IfArtifactExists ifExists, CancellationToken token);
    }
}

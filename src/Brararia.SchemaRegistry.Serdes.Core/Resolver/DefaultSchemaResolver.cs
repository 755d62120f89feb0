/*
 * Resolves the schema for a record or an artifact reference by combining a configurable reference
 * strategy, a local artifact cache, a retry wrapper and a registry client. Configure must run
 * first: it parses the property dictionary and builds the strategy, cache, retry handler and
 * client, and until then the reference overload of ResolveSchemaAsync throws
 * InvalidOperationException. A record takes one of three paths: auto-registration of its extracted
 * schema, lookup by schema content, or lookup of a reference built by the strategy with explicit
 * settings overriding it. Registry loads fetch the raw schema bytes plus every transitively
 * referenced schema and hand them to SchemaParser. Failures other than serialization, argument and
 * cancellation exceptions are wrapped in SerializationException.
 */
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Client;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Brararia.Serdes;
using ArtifactReference = Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy.ArtifactReference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Default implementation of ISchemaResolver
    /// </summary>
    /// <typeparam name="S">Schema type</typeparam>
    /// <typeparam name="T">Record value type</typeparam>
    /// <remarks>
    /// This implementation is a wrapper around a schema registry client. It ensure the correct 
    /// resolution for each data record to its associated schemas.<para>
    /// Configuration of these instances is done using a Dictionary of properties.
    /// <seealso cref="SchemaResolverProperties" />
    /// </para>
    /// </remarks>
    public class DefaultSchemaResolver<S, T> : ISchemaResolver<S, T>, IDisposable
    {
        /// <summary>
        /// Registry client instance
        /// </summary>
        private protected ISchemaRegistryClient Client { get; set; }

        /// <summary>
        /// Artifact reference resolver strategy instance
        /// </summary>
        private protected IArtifactReferenceResolverStrategy<T, S> Strategy { get; set; }
        /// <summary>
        /// Explicit Artifact ID
        /// </summary>
        private protected string? ExplicitArtifactId { get; set; }
        /// <summary>
        /// Explicit Group ID
        /// </summary>
        private protected string? ExplicitGroupId { get; set; }
        /// <summary>
        /// Explicit Version
        /// </summary>
        private protected string? ExplicitVersion { get; set; }
        /// <summary>
        /// Schema cache
        /// </summary>
        private protected IArtifactCache<S> Cache { get; set; }

        /// <summary>
        /// Cache latest schemas
        /// </summary>
        private protected bool CacheLatest { get; set; }

        /// <summary>
        /// Auto register artifacts for the record schema
        /// </summary>
        private protected bool AutoRegisterArtifact { get; set; }
        /// <summary>
        /// Location of the schema, used with an ISchemaLocationReader
        /// </summary>
        private protected string? SchemaLocation { get; set; }

        /// <summary>
        /// How to handle an autoregister request for an existing/duplicate artifact
        /// </summary>
        private protected IfArtifactExists AutoRegisterArtifactIfExists { get; set; }

        /// <summary>
        /// Request retry handler
        /// </summary>
        private protected RetryHandler RetryHandler { get; set; }

        /// <summary>
        /// Whether to find the latest artifact version
        /// </summary>
        private protected bool FindLatestArtifact { get; set; }

        /// <summary>
        /// Configure does not set this; it must be assigned before resolving. Whether it is an
        /// ISchemaDataReader or an ISchemaLocationReader decides whether a schema can be taken from
        /// the record or from SchemaLocation, and so whether content lookup is possible.
        /// </summary>
        public ISchemaParser<S> SchemaParser { get; set; }

        /// <summary>
        /// Constructor, used by Configure. After creation <c>Configure</c> must be called.
        /// </summary>
        public DefaultSchemaResolver() : base()
        {
        }

        public void Configure(IDictionary<string, object?> properties)
        {
            // FromDictionary fills any missing keys with defaults before reading them, so only the
            // keys that have no default, such as the registry URL, must be supplied.
            var parsedProperties = SchemaResolverProperties.FromDictionary(properties);
            var clientProps = new SchemaRegistryClientProperties()
            {
                RegistryUrl = parsedProperties.RegistryUrl,
                Username = parsedProperties.Username,
                Password = parsedProperties.Password,
                ValidateCertificate = parsedProperties.ValidateCertificate,
                ValidateCertificateHostname = parsedProperties.ValidateCertificateHostName,
                TrustStore = parsedProperties.TrustStore,
                FindLatest = parsedProperties.FindLatestArtifact,
                NetworkTraceEnabled = parsedProperties.NetworkTraceEnabled,
                NetworkTraceMaxLogSize = parsedProperties.NetworkTraceMaxLogSize,
            };
            ExplicitArtifactId = parsedProperties.ExplicitArtifactArtifactId;
            ExplicitGroupId = parsedProperties.ExplicitArtifactGroupId;
            ExplicitVersion = parsedProperties.ExplicitArtifactVersion;
            // The same flag is passed to the client, and here it also turns off content-based
            // resolution in IsResolvableByContent.
            FindLatestArtifact = parsedProperties.FindLatestArtifact;
            // RetryHandler rejects fewer than one attempt or a negative backoff, so a bad retry
            // setting fails here rather than at the first lookup.
            this.RetryHandler = new RetryHandler(parsedProperties.RequestAttempts, parsedProperties.RequestAttemptBackoff);
            var strategyType = parsedProperties.ArtifactReferenceResolverStrategyType;
            // The default strategy setting is the open generic BrarariaTopicIdStrategy<,>. Both it
            // and the closed form are constructed directly so that they receive the topic profile,
            // while any other strategy type is created reflectively.
            if (strategyType!= typeof(BrarariaTopicIdStrategy<,>) && strategyType != typeof(BrarariaTopicIdStrategy<T,S>))
            {
                this.Strategy = SchemaResolverProperties.CreateArtifactReferenceResolverStrategy<T, S>(strategyType);
            } else
            {
                this.Strategy = new BrarariaTopicIdStrategy<T, S>(parsedProperties.StrategyTopicProfile);
            }
            CacheLatest = parsedProperties.CacheLatest;
            AutoRegisterArtifact = parsedProperties.AutoRegisterArtifact;
            SchemaLocation = parsedProperties.SchemaLocation;
            // Translates the properties enum into the client's IfArtifactExists enum; a value
            // outside the three known cases throws.
            switch (parsedProperties.AutoRegisterArtifactIfExists)
            {
                case SchemaResolverProperties.IfArtifactExists.Fail:
                    AutoRegisterArtifactIfExists = IfArtifactExists.FAIL;
                    break;
                case SchemaResolverProperties.IfArtifactExists.CreateVersion:
                    AutoRegisterArtifactIfExists = IfArtifactExists.CREATE_VERSION;
                    break;
                case SchemaResolverProperties.IfArtifactExists.FindOrCreateVersion:
                    AutoRegisterArtifactIfExists = IfArtifactExists.FIND_OR_CREATE_VERSION;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(properties), parsedProperties.AutoRegisterArtifactIfExists, $"Unrecognised {nameof(IfArtifactExists)} value: {parsedProperties.AutoRegisterArtifactIfExists}");
            }
            // A new cache is built on every Configure call, so reconfiguring drops every schema
            // cached before.
            Cache = new ArtifactCache<S>(parsedProperties.CacheTtl, parsedProperties.UseCachedOnError);
            // Disposes the client from an earlier Configure call before replacing it; on the first
            // call Client is still null.
            this.Client?.Dispose();
            Client = SchemaRegistryClient.Create(clientProps);
        }

        /// <summary>
        /// When CacheLatest is false, a reference that is not exact is first resolved against the
        /// registry, with retries, so the cache is keyed by the concrete artifact. When CacheLatest
        /// is true, the partial reference as given is the cache key.
        /// </summary>
        public async ValueTask<ISchemaLookupResult<S>> ResolveSchemaAsync(IArtifactReference artifactReference,
            CancellationToken token = default)
        {
            if (artifactReference == null)
            {
                throw new ArgumentNullException(nameof(artifactReference), $"{nameof(artifactReference)} should not be null");
            }
            if (Cache == null)
            {
                throw new InvalidOperationException(typeof(DefaultSchemaResolver<,>).Name + " has not been configured");
            }

            if (!CacheLatest)
            {
                // an exact artifact reference is used as is
                if (!IsExactReference(artifactReference))
                {
                    // For example, group "g" and artifact "a" with no version become a reference
                    // that carries a version and ids, as returned by the registry.
                    artifactReference = await RetryHandler.CallWithRetryAsync(async cancelToken =>
                        await ResolveFullReferenceAsync(artifactReference, cancelToken), token);
                }
            }

            // On a cache miss the loader completes any missing coordinates, then downloads and
            // parses the schema; the whole loader runs inside the retry handler. The lambda
            // reassigns the captured artifactReference variable.
            return await Cache.GetArtifactAsync(artifactReference, RetryHandler.WrapWithRetry(async cancelToken =>
            {
                // An exact reference can still lack fields; for example, one with only a GlobalId.
                // IsFullReference requires all six fields, so such a reference is completed before
                // loading.
                if (!IsFullReference(artifactReference))
                {
                    artifactReference = await ResolveFullReferenceAsync(artifactReference, cancelToken);
                }

                return await LoadSchemaFromRegistryAsync(artifactReference, cancelToken);
            }), token);
        }

        public async ValueTask<ISchemaLookupResult<S>> ResolveSchemaAsync(IRecord<T> record,
            CancellationToken token = default)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record), $"{nameof(record)} should not be null");
            }

            try
            {
                var parsedSchema = ExtractSchema(record);
                var initialReference = CreateInitialReference(record, parsedSchema);
                // Auto-registration takes priority over content lookup, and the plain reference
                // lookup is the fallback.
                if (AutoRegisterArtifact)
                {
                    // When auto-registration is on, ExtractSchema throws instead of returning
                    // null, so parsedSchema is non-null here.
                    return await ResolveSchemaWithAutoRegisterAsync(parsedSchema, initialReference, token);
                }

                // Content lookup runs only when a schema was actually extracted.
                if (parsedSchema != null && IsResolvableByContent())
                {
                    return await ResolveSchemaByContentAsync(parsedSchema, initialReference, token);
                }

                return await ResolveSchemaAsync(initialReference, token);

            }
            catch (Exception e) when (e is SerializationException ||
                                      e is ArgumentException ||
                                      e is OperationCanceledException)
            {
                // These exception types pass through unwrapped; every other failure is wrapped
                // together with the record's text.
                throw;
            }
            catch (Exception e)
            {
                throw new SerializationException($"Failed to resolve schema for record {record}", e);
            }
        }

        /// <summary>
        /// The cache key is the UTF-8 decoding of the raw schema bytes, so identical schema text
        /// shares one entry. The registry is asked for the artifact whose content matches, within
        /// the initial coordinates, and the result reuses the locally parsed schema instead of
        /// downloading it.
        /// </summary>
        private async ValueTask<ISchemaLookupResult<S>> ResolveSchemaByContentAsync(
            IParsedSchema<S> parsedSchema, IArtifactReference initialReference, CancellationToken token)
        {

            string keyForCache = Encoding.UTF8.GetString(parsedSchema.RawSchema);
            return await Cache.GetArtifactByContent(
                keyForCache,
                RetryHandler.WrapWithRetry<ISchemaLookupResult<S>>(async cancelToken =>
                {
                    var foundReference = await Client.ResolveFullReferenceByContent(
                        parsedSchema.RawSchema,
                        SchemaParser.ArtifactType,
                        ToContentType(SchemaParser.ArtifactType),
                        new ArtifactCoordinates(initialReference),
                        cancelToken);
                    return new SchemaLookupResult<S> { ParsedSchema = parsedSchema, Artifact = foundReference };
                }), token);
        }

        /// <summary>
        /// The schema is required when the strategy asks for it or when auto-registration is on.
        /// Otherwise it is extracted only when content lookup is possible. A data reader takes
        /// precedence over a location reader.
        /// </summary>
        private IParsedSchema<S>? ExtractSchema(IRecord<T> record)
        {
            bool weNeedTheSchema = Strategy.LoadSchema || AutoRegisterArtifact;
            if (!weNeedTheSchema && !IsResolvableByContent())
            {
                return null;
            }

            IParsedSchema<S>? schema = null;
            if (SchemaParser is ISchemaDataReader<S, T> schemaDataReader)
            {
                schema = schemaDataReader.GetSchemaFromData(record);
            }
            else if (SchemaLocation != null && SchemaParser is ISchemaLocationReader<S> schemaLocationReader)
            {
                schema = schemaLocationReader.GetSchemaFromLocation(SchemaLocation);
            }

            // An optional extraction that yields nothing returns null, so the caller falls back to
            // the reference lookup.
            if (schema == null && !weNeedTheSchema)
            {
                return null;
            }
            if (schema == null)
            {
                throw new SerializationException("Schema Parser returned null schema when it is required.");
            }

            if (schema.RawSchema == null)
            {
                throw new SerializationException("Schema Parser returned null RawSchema bytes when it is required.");
            }

            return schema;
        }

        /// <summary>
        /// Content lookup is disabled when latest lookup or an explicit version is configured, so
        /// those settings go through the reference path. It also needs a parser that can produce
        /// the schema from the record or from SchemaLocation.
        /// </summary>
        private bool IsResolvableByContent()
        {
            return !FindLatestArtifact && ExplicitVersion == null && 
                   ( SchemaParser is ISchemaDataReader<S, T> ||
                                (SchemaLocation != null && SchemaParser is ISchemaLocationReader<S>));
        }

        /// <summary>
        /// This uses the same content-derived cache key as content lookup. The registry call
        /// applies the AutoRegisterArtifactIfExists policy to an artifact that already exists.
        /// </summary>
        private async Task<ISchemaLookupResult<S>> ResolveSchemaWithAutoRegisterAsync(IParsedSchema<S> parsedSchema,
            IArtifactReference initialReference, CancellationToken token)
        {
            string keyForCache = Encoding.UTF8.GetString(parsedSchema.RawSchema);
            return await Cache.GetArtifactByContent(
                keyForCache,
                RetryHandler.WrapWithRetry<ISchemaLookupResult<S>>(async cancelToken =>
                {
                    var foundReference = await Client.AutoRegister(
                        parsedSchema.RawSchema,
                        SchemaParser.ArtifactType,
                        ToContentType(SchemaParser.ArtifactType) ,
                        new ArtifactCoordinates(initialReference),
                        AutoRegisterArtifactIfExists,
                        cancelToken);
                    return new SchemaLookupResult<S> { ParsedSchema = parsedSchema, Artifact = foundReference };
                }), token);
        }

        /// <summary>
        /// Client failures other than the three passthrough kinds are wrapped with the reference in
        /// the message.
        /// </summary>
        private async Task<IArtifactReference> ResolveFullReferenceAsync(IArtifactReference artifactReference,
            CancellationToken token)
        {
            try
            {
                return await Client.ResolveFullReference(artifactReference, token);

            }
            catch (Exception e) when (e is SerializationException ||
                                      e is ArgumentException ||
                                      e is OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SerializationException(
                    $"Failed to resolve full reference for artifact {artifactReference}", e);
            }
        }

        /// <summary>
        /// The schema stream is read fully and disposed before the references are fetched. The
        /// result keeps the reference it was given, which the caller has already completed.
        /// </summary>
        private async Task<ISchemaLookupResult<S>> LoadSchemaFromRegistryAsync(IArtifactReference artifactReference,
            CancellationToken token)
        {
            try
            {
                byte[] rawSchema;
                using (var schemaStream = await Client.ResolveSchemaBytes(artifactReference, token))
                {
                    rawSchema = await ReadStreamToBytesAsync(schemaStream);
                }

                // This is null when the schema has no references; SchemaParser receives that null.
                var schemaReferences = await GetSchemaReferences(artifactReference, token);
                var parsedSchema = SchemaParser.Parse(rawSchema, schemaReferences);
                return new SchemaLookupResult<S> { ParsedSchema = parsedSchema, Artifact = artifactReference };

            }
            catch (Exception e) when (e is SerializationException ||
                                      e is ArgumentException ||
                                      e is OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SerializationException($"Failed to resolve schema for artifact reference {artifactReference}", e);
            }
        }

        /// <summary>
        /// Explicit group, artifact and version settings override the strategy's values, while the
        /// ids and the name pass through. For example, the strategy gives ("g1", "orders-value",
        /// null) and the explicit version is "3", which yields ("g1", "orders-value", "3").
        /// </summary>
        private ArtifactReference CreateInitialReference(IRecord<T> record, IParsedSchema<S>? parsedSchema)
        {
            var artifact = Strategy.ResolveArtifactReference(record, parsedSchema);
            if (artifact == null)
            {
                throw new SerializationException("Artifact reference resolver strategy returned a null artifact reference");
            }
            return new ArtifactReference(
                ExplicitGroupId ?? artifact.GroupId, 
                ExplicitArtifactId ?? artifact.ArtifactId, 
                ExplicitVersion ?? artifact.Version,
                artifact.GlobalId, 
                artifact.ContentId, 
                artifact.Name);
        }

        /// <summary>
        /// Pushes only the direct references onto the shared stack; duplicates are filtered by the
        /// caller.
        /// </summary>
        private async Task GetReferencesForSchema(IArtifactReference reference,
            Stack<IArtifactReference> collector, CancellationToken token)
        {
            var coordinates = new ArtifactCoordinates(reference);
            var schemaReferences = await Client.ResolveSchemaReferences(coordinates, token);
            foreach (var schemaReference in schemaReferences)
            {
                collector.Push(schemaReference);
            }
        }

        /// <summary>
        /// Walks the reference graph depth-first with an explicit stack. The visited set is seeded
        /// with the root, so a cycle back to it is not fetched, and each set of coordinates is
        /// collected once. For example, root R references A and B, and A references B: B is popped
        /// and collected, then A, then B is popped again and skipped. The result is keyed by
        /// reference Name, so two references with the same Name keep only the later bytes.
        /// </summary>
        private async Task<IDictionary<string, byte[]>?> GetSchemaReferences(IArtifactReference rootReference,
            CancellationToken token)
        {
            var referenceStack = new Stack<IArtifactReference>();
            await GetReferencesForSchema(rootReference, referenceStack, token);

            // With no direct references the result is null rather than an empty dictionary.
            if (referenceStack.Count == 0)
            {
                return null;
            }

            var visited = new HashSet<ArtifactCoordinates> { new ArtifactCoordinates(rootReference) };
            var referencesToFetch = new List<IArtifactReference>();
            while (referenceStack.Count > 0)
            {
                var currentReference = referenceStack.Pop();
                var coordinates = new ArtifactCoordinates(currentReference);

                if (!visited.Contains(coordinates))
                {
                    visited.Add(coordinates);
                    referencesToFetch.Add(currentReference);
                    await GetReferencesForSchema(currentReference, referenceStack, token);
                }
            }

            // Bytes are downloaded only after the walk finishes, with one request for each
            // distinct reference.
            var result = new Dictionary<string, byte[]>();
            foreach (var reference in referencesToFetch)
            {
                using (var stream = await Client.ResolveSchemaBytes(reference, token))
                {
                    result[reference.Name] = await ReadStreamToBytesAsync(stream);
                }
            }

            return result;
        }

        /// <summary>
        /// Buffers the whole stream in memory; the caller owns and disposes the source stream.
        /// </summary>
        private static async Task<byte[]> ReadStreamToBytesAsync(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Only "JSON" and "AVRO" are accepted, and both map to application/json; any other type
        /// throws. Content lookup uses this as well as auto-registration.
        /// </summary>
        private static string ToContentType(string artifactType)
        {
            if (artifactType == "JSON" || artifactType == "AVRO")
            {
                return "application/json";
            }

            throw new SerializationException("Artifact type not supported for auto-register: " + artifactType);
        }

        /// <summary>
        /// A reference is exact if it has a content or global id, or both an artifact id and a
        /// version. For example, artifact "orders" with version "2" is exact, while "orders" with
        /// no version is not.
        /// </summary>
        private static bool IsExactReference(IArtifactReference? reference)
        {
            if (reference == null)
            {
                return false;
            }
            if (reference.ContentId.HasValue || reference.GlobalId.HasValue)
            {
                return true;
            }
            // if both artifactId and version are set
            return reference.ArtifactId != null && reference.Version != null;
        }

        private static bool IsFullReference(IArtifactReference? reference)
        {
            return reference != null &&
                   reference.ArtifactId != null &&
                   reference.GroupId != null &&
                   reference.Version != null &&
                   reference.ContentId.HasValue &&
                   reference.GlobalId.HasValue &&
                   reference.Name != null;
        }

        /// <summary>
        /// The client is disposed only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Client?.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

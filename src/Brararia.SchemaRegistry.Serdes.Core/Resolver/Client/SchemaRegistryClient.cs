/*
 * Talks to a schema registry over HTTP through a generated Kiota RegistryClient. It turns partial
 * artifact references or raw schema bytes into fully identified references, lists the schemas a
 * version references, fetches schema bytes and auto-registers schemas. Create makes the instance
 * and runs Config, which builds the handler chain, HttpClient, authentication provider and request
 * adapter that every later call goes through, and stores FindLatest for reference searches. Each
 * registry call rethrows cancellation unchanged, logs other failures at Warn and wraps them in
 * SerializationException. Responses are checked by internal static validators that log a specific
 * template before throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;
using Brararia.Serdes;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Brararia.SchemaRegistry.Serdes.Core.Client;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using Brararia.SchemaRegistry.Serdes.Core.Logging;
using ArtifactReference = Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy.ArtifactReference;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client;

internal class SchemaRegistryClient : ISchemaRegistryClient, IDisposable
{
    /// <summary>
    /// The constructor is private, so this is the only way to get a configured instance. If Config
    /// throws part-way, Dispose runs before the rethrow so an HttpClient that was already created
    /// is released and no half-built client is returned.
    /// </summary>
    internal static SchemaRegistryClient Create(SchemaRegistryClientProperties properties)
    {
        SchemaRegistryClient client = new SchemaRegistryClient();
        try
        {
            client.Config(properties);
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    /// <summary>
    /// One static logger is shared by all instances; each template's placeholders are filled
    /// positionally from the args array passed with it, so argument order must match placeholder
    /// order.
    /// </summary>
    private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(SchemaRegistryClient));
    private static readonly LogTemplate ResolveFullReferenceFailureTemplate = new("Failed to resolve full reference from {reference}: {error}");
    private static readonly LogTemplate ResolveFullReferenceByContentFailureTemplate = new("Failed to resolve full reference by content from {reference}: {error}");
    private static readonly LogTemplate ResolveSchemaReferencesFailureTemplate = new("Failed to resolve schema references for groupId={groupId}, artifactId={artifactId}, version={version}: {error}");
    private static readonly LogTemplate ResolveSchemaBytesFailureTemplate = new("Failed to resolve schema bytes for {reference} by {method}: {error}");
    private static readonly LogTemplate NoResultsWarningTemplate = new("No results from registry when resolving {reference}");
    private static readonly LogTemplate ResolveByContentNullResponseTemplate = new("Null response from registry when resolving by content {reference}");
    private static readonly LogTemplate ResolveByContentNullVersionsTemplate = new("No versions list in response when resolving by content {reference}");
    private static readonly LogTemplate ResolveByContentNullGlobalIdTemplate = new("Registry response missing GlobalId when resolving by content {reference}");
    private static readonly LogTemplate ResolveByContentNullContentIdTemplate = new("Registry response missing ContentId when resolving by content {reference}");
    private static readonly LogTemplate AutoRegisterFailureTemplate = new("Failed to auto register schema for groupId={groupId}, artifactId={artifactId}: {error}");
    private static readonly LogTemplate AutoRegisterNullResponseTemplate = new("Null response from registry when auto registering schema for groupId={groupId}, artifactId={artifactId}");
    private static readonly LogTemplate AutoRegisterNullVersionTemplate = new("No version metadata in response when auto registering schema for groupId={groupId}, artifactId={artifactId}");
    private static readonly LogTemplate AutoRegisterNullGlobalIdTemplate = new("Registry response missing GlobalId when auto registering schema for groupId={groupId}, artifactId={artifactId}");
    private static readonly LogTemplate AutoRegisterNullContentIdTemplate = new("Registry response missing ContentId when auto registering schema for groupId={groupId}, artifactId={artifactId}");

    /// <summary>
    /// Client and HttpClient are assigned only in Config and stay null until it runs; Client is the
    /// entry point for every registry request below.
    /// </summary>
    private RegistryClient Client { get; set; }
    private HttpClient HttpClient { get; set; }
    /// <summary>
    /// Read only by ResolveFullReference, where it adds a GlobalId-descending sort to the search.
    /// </summary>
    private bool FindLatest { get; set; }


    private SchemaRegistryClient()
    {
    }

    /// <summary>
    /// The order of steps matters: the certificate callback must be set on the innermost handler,
    /// the HttpClient must exist before the adapter that is given it, and Client is created last
    /// from the configured adapter.
    /// </summary>
    private void Config(SchemaRegistryClientProperties properties)
    {
        HttpClientHandler httpHandler = new HttpClientHandler();
        // With validation on, the callback hands every TLS check to ValidateServerCertificate with
        // the trust store and hostname flag captured from properties; with it off, the callback
        // returns true for any certificate and any error set.
        if (properties.ValidateCertificate)
        {
            httpHandler.ServerCertificateCustomValidationCallback = (_, cert, certChain, errors) =>
                ValidateServerCertificate(cert, certChain, errors, properties.TrustStore, properties.ValidateCertificateHostname);
        }
        else
        {
            httpHandler.ServerCertificateCustomValidationCallback = (message, cert, certChain, errors) => true;
        }

        // Handlers wrap outward: when tracing is on the chain is NetworkTraceLoggingHandler, then
        // ForceHttp11Handler, then the HttpClientHandler that performs the connection.
        HttpMessageHandler handler = new ForceHttp11Handler(httpHandler);
        if (properties.NetworkTraceEnabled)
        {
            NetworkTraceLoggingOptions networkTracingOptions = new NetworkTraceLoggingOptions
            {
                LogRequestBodies = properties.LogRequestBodies,
                LogResponseBodies = properties.LogResponseBodies,
                NetworkTraceMaxLogSize = properties.NetworkTraceMaxLogSize
            };
            handler = new NetworkTraceLoggingHandler(handler, Logger, networkTracingOptions);
        }

        // The HttpClient built here is owned by this instance and is the one released in Dispose.
        HttpClient = KiotaClientFactory.Create(handler);
        IAuthenticationProvider authenticationProvider;
        // A null or empty username selects anonymous access; otherwise basic credentials are used
        // with the password passed as given.
        if (!string.IsNullOrEmpty(properties.Username))
        {
            authenticationProvider = new BasicAuthenticationProvider(properties.Username, properties.Password);
        }
        else
        {
            authenticationProvider = new AnonymousAuthenticationProvider();
        }

        HttpClientRequestAdapter adapter = new HttpClientRequestAdapter(authenticationProvider, httpClient: HttpClient);
        adapter.BaseUrl = properties.RegistryUrl;
        Client = new RegistryClient(adapter);
        FindLatest = properties.FindLatest;
    }

    /// <summary>
    /// Only the managed HttpClient is released; the null-conditional covers the case where Create
    /// disposes after Config failed before HttpClient was assigned.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            HttpClient?.Dispose();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Checks run in a fixed order. No errors returns true. A missing certificate returns false. A
    /// name mismatch fails only when validateHostNames is set. If no chain error remains, the
    /// certificate is accepted. Otherwise the chain is rebuilt against trustedRoots and accepted
    /// only when its top certificate matches one of them. For example, errors =
    /// NameMismatch|ChainErrors with validateHostNames false skips the name check, then rebuilds
    /// with IgnoreInvalidName added.
    /// </summary>
    internal static bool ValidateServerCertificate(X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors, X509Certificate2Collection trustedRoots,
        bool validateHostNames)
    {
        if (errors == SslPolicyErrors.None)
        {
            return true;
        }

        bool chainErrorsPresent = (errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0;
        bool nameMismatch = (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0;

        if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
        {
            return false;
        }

        if (nameMismatch && validateHostNames)
        {
            return false;
        }

        if (!chainErrorsPresent)
        {
            return true;
        }

        if (cert == null || chain?.ChainPolicy == null)
        {
            return false;
        }

        // ExtraStore lets the builder use the configured roots even if the system store lacks
        // them. AllowUnknownCertificateAuthority lets Build succeed with such a root, which is why
        // acceptance then depends on the thumbprint match below. Assigning VerificationFlags
        // replaces any flags set before.
        chain.ChainPolicy.ExtraStore.AddRange(trustedRoots);
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
        if (!validateHostNames)
        {
            chain.ChainPolicy.VerificationFlags |= X509VerificationFlags.IgnoreInvalidName;
        }

        if (!chain.Build(cert))
        {
            return false;
        }

        if (chain.ChainElements.Count == 0)
        {
            return false;
        }

        // The last chain element is the top of the built chain. It must equal one of trustedRoots
        // by thumbprint string; a chain that builds but ends elsewhere returns false.
        X509Certificate2 topOfChain = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;

        foreach (var trustedCert in trustedRoots)
        {
            if (topOfChain.Thumbprint == trustedCert.Thumbprint)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resolve full reference from the reference (or possible references) we have from the registry
    /// </summary>
    /// <param name="artifactReference">incomplete reference from the serdes consumer</param>
    /// <param name="token">abort token</param>
    /// <returns>complete and full reference</returns>
    /// <exception cref="SerializationException">thrown when the registry doesn't return what we need</exception>
    public async ValueTask<IArtifactReference> ResolveFullReference(IArtifactReference artifactReference, CancellationToken token)
    {
        if (artifactReference == null)
        {
            throw new ArgumentNullException(nameof(artifactReference));
        }

        // At least one of ContentId, GlobalId or ArtifactId is required; a reference carrying only
        // GroupId or Version is rejected before any request is made.
        if (artifactReference.ContentId == null && artifactReference.GlobalId == null && artifactReference.ArtifactId == null)
        {
            throw new SerializationException($"ArtifactReference is not specific enough to resolve full reference. {artifactReference}");
        }

        VersionSearchResults searchResult;
        try
        {
            // Only the first hit is used, so Limit is 1. When FindLatest is set, sorting by
            // GlobalId descending makes that hit the most recently registered match. Otherwise the
            // registry's default order decides which of several matches is returned. Null
            // reference fields are passed as null query parameters.
            searchResult = await Client.Search.Versions.GetAsync(config =>
            {
                if (FindLatest)
                {
                    config.QueryParameters.OrderbyAsVersionSortBy = VersionSortBy.GlobalId;
                    config.QueryParameters.OrderAsSortOrder = SortOrder.Desc;
                }

                config.QueryParameters.Limit = 1;

                // the rest of the parameters are all optional and only one set of them is required to narrow down what we are searching for
                config.QueryParameters.ArtifactId = artifactReference.ArtifactId;
                config.QueryParameters.GroupId = artifactReference.GroupId;
                config.QueryParameters.Version = artifactReference.Version;
                config.QueryParameters.GlobalId = artifactReference.GlobalId;
                config.QueryParameters.ContentId = artifactReference.ContentId;
            }, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveFullReferenceFailureTemplate, args: [artifactReference.ToString(), ex.Message]);
            }

            throw new SerializationException($"Failed to resolve full reference from initial {artifactReference}", ex);
        }

        // A null result, a null Versions list and an empty list are all treated as not found.
        if (searchResult?.Versions == null || searchResult.Versions.Count <= 0)
        {
            string logMsg = $"Failed to resolve full reference from initial {artifactReference}. No results from registry";
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(NoResultsWarningTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(logMsg);
        }

        SearchedVersion firstResult = searchResult.Versions[0];

        // A missing group id is replaced with "default". The other fields are copied as returned;
        // unlike the by-content path, a null GlobalId or ContentId is not rejected here.
        return new ArtifactReference(
            firstResult.GroupId ?? "default",
            firstResult.ArtifactId,
            firstResult.Version,
            firstResult.GlobalId,
            firstResult.ContentId,
            firstResult.Name
        );
    }


    /// <summary>
    /// Resolve full reference (mainly the contentId and globalId) given the raw schema
    /// </summary>
    /// <param name="rawSchema">the raw schema</param>
    /// <param name="artifactType"></param>
    /// <param name="contentType">the content type to affiliate with the raw schema</param>
    /// <param name="artifactReference">the destination in the registry</param>
    /// <param name="token"></param>
    /// <returns>an full resolved reference to the schema in the registry</returns>
    public async ValueTask<IArtifactReference> ResolveFullReferenceByContent(byte[] rawSchema, string artifactType, string contentType, ArtifactCoordinates artifactReference,
        CancellationToken token)
    {
        if (rawSchema == null)
        {
            throw new ArgumentNullException(nameof(rawSchema));
        }

        if (artifactType == null)
        {
            throw new ArgumentNullException(nameof(artifactType));
        }

        if (contentType == null)
        {
            throw new ArgumentNullException(nameof(contentType));
        }

        if (artifactReference == null)
        {
            throw new ArgumentNullException(nameof(artifactReference));
        }

        // The schema bytes are posted as the request body, first with Canonical true. Each attempt
        // builds its own MemoryStream because the first stream has already been read by the time a
        // retry is needed.
        VersionSearchResults? searchResult;
        try
        {
            using var requestStream = new MemoryStream(rawSchema);
            searchResult = await Client.Search.Versions.PostAsync(requestStream, contentType, config =>
            {
                // only ArtifactType is really required, but GroupId and ArtifactId can help narrow down results
                config.QueryParameters.GroupId = artifactReference.GroupId;
                config.QueryParameters.ArtifactId = artifactReference.ArtifactId;
                config.QueryParameters.ArtifactType = artifactType;

                // with a lot of reading and research it seems the best way to find the most accurate results is to order by GlobalId in descending order
                config.QueryParameters.OrderbyAsVersionSortBy = VersionSortBy.GlobalId;
                config.QueryParameters.OrderAsSortOrder = SortOrder.Desc;

                config.QueryParameters.Canonical = true;
                config.QueryParameters.Limit = 1;
            }, token);

            // The retry with Canonical false runs when Versions is null, Count is null or not
            // positive (GetValueOrDefault turns null into 0), or the list is empty. For example,
            // Count = null with one version in the list still triggers the retry.
            if (searchResult?.Versions == null || searchResult.Count.GetValueOrDefault() <= 0 || searchResult.Versions.Count <= 0)
            {
                // fallback if nothing is returned for the raw payload (never deserialized) 
                using var requestStream2 = new MemoryStream(rawSchema);
                searchResult = await Client.Search.Versions.PostAsync(requestStream2, contentType, config =>
                {
                    // only ArtifactType is really required, but GroupId and ArtifactId can help narrow down results
                    config.QueryParameters.GroupId = artifactReference.GroupId;
                    config.QueryParameters.ArtifactId = artifactReference.ArtifactId;
                    config.QueryParameters.ArtifactType = artifactType;

                    // with a lot of reading and research it seems the best way to find the most accurate results is to order by GlobalId in descending order
                    config.QueryParameters.OrderbyAsVersionSortBy = VersionSortBy.GlobalId;
                    config.QueryParameters.OrderAsSortOrder = SortOrder.Desc;
                    config.QueryParameters.Canonical = false;
                    config.QueryParameters.Limit = 1;
                }, token);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveFullReferenceByContentFailureTemplate, args: [artifactReference.ToString(), ex.Message]);
            }

            // The message carries only the schema length, not its content.
            throw new SerializationException($"Failed to resolve artifact reference by content[len={rawSchema.Length}] and reference {artifactReference}", ex);
        }

        // The final result, even if the retry also came back empty, goes through the validator,
        // which throws with a message naming which part was missing.
        SearchedVersion version = ValidateResolveByContentResponse(searchResult, artifactReference, rawSchema.Length);

        return new ArtifactReference(
            version.GroupId ?? "default",
            version.ArtifactId,
            version.Version,
            version.GlobalId,
            version.ContentId,
            version.Name
        );
    }

    /// <summary>
    /// Checks run in order: null response, null Versions, no results, then the identifiers of the
    /// first version. Each failure logs its own template before throwing, so a log line shows
    /// exactly which check failed.
    /// </summary>
    internal static SearchedVersion ValidateResolveByContentResponse(VersionSearchResults? versionResults, ArtifactCoordinates artifactReference, int rawSchemaLength)
    {
        if (versionResults == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveByContentNullResponseTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(
                $"Could not resolve artifact reference by content[len={rawSchemaLength}] and reference {artifactReference}. Null response from registry.");
        }

        if (versionResults.Versions == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveByContentNullVersionsTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(
                $"Could not resolve artifact reference by content[len={rawSchemaLength}] and reference {artifactReference}. No versions list in response.");
        }

        // The same emptiness test as the retry condition, so a result that triggered the retry and
        // came back the same way is rejected here.
        if (versionResults.Count.GetValueOrDefault() <= 0 || versionResults.Versions.Count <= 0)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(NoResultsWarningTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(
                $"Could not resolve artifact reference by content[len={rawSchemaLength}] and reference {artifactReference}. No results from registry.");
        }

        SearchedVersion version = versionResults.Versions[0];
        ValidateResolvedVersionIdentifiers(version, artifactReference, rawSchemaLength);

        return version;
    }

    /// <summary>
    /// Only GlobalId and ContentId are required. GlobalId is checked first, so when both are
    /// missing the error names GlobalId.
    /// </summary>
    internal static void ValidateResolvedVersionIdentifiers(SearchedVersion version, ArtifactCoordinates artifactReference, int rawSchemaLength)
    {
        if (version.GlobalId == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveByContentNullGlobalIdTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(
                $"Could not resolve artifact reference by content[len={rawSchemaLength}] and reference {artifactReference}. Registry response is missing GlobalId.");
        }

        if (version.ContentId == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveByContentNullContentIdTemplate, args: [artifactReference.ToString()]);
            }

            throw new SerializationException(
                $"Could not resolve artifact reference by content[len={rawSchemaLength}] and reference {artifactReference}. Registry response is missing ContentId.");
        }
    }

    /// <summary>
    /// given a complete reference we resolve any other schema that this schema references
    /// </summary>
    /// <param name="coordinate">full version of the artifact including the references attribute</param>
    /// <param name="token">abort token</param>
    /// <returns>List of all the references</returns>
    /// <exception cref="SerializationException">thrown when the registry returns null</exception>
    public async ValueTask<List<IArtifactReference>> ResolveSchemaReferences(ArtifactCoordinates coordinate, CancellationToken token)
    {
        // The generated model type is written out in full because ArtifactReference in this file
        // is aliased to the Strategy type that is returned. The request targets one exact group,
        // artifact and version.
        List<Brararia.SchemaRegistry.Serdes.Core.Client.Models.ArtifactReference>? references;
        try
        {
            references = await Client
                .Groups[coordinate.GroupId ?? "default"]
                .Artifacts[coordinate.ArtifactId]
                .Versions[coordinate.Version]
                .References
                .GetAsync(cancellationToken: token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveSchemaReferencesFailureTemplate, args: [coordinate.GroupId, coordinate.ArtifactId, coordinate.Version, ex.Message]);
            }

            throw new SerializationException($"Failed to resolve schema references for {coordinate}", ex);
        }

        // A null response is an error, but an empty list is valid and yields an empty result.
        if (references == null)
        {
            throw new SerializationException($"Failed to resolve schema references for {coordinate}. Null response from registry.");
        }
        
        var complete = new List<IArtifactReference>(references.Count);
        foreach (Brararia.SchemaRegistry.Serdes.Core.Client.Models.ArtifactReference reference in references)
        {
            // Each result carries only group, artifact, version and name, with no GlobalId or
            // ContentId. ResolveSchemaBytes will therefore take its coordinates branch for these
            // unless ids are filled in first.
            complete.Add(new ArtifactReference(reference.GroupId ?? "default", reference.ArtifactId, reference.Version, name: reference.Name));
        }
        
        return complete;
    }


    /// <summary>
    /// Given a complete reference we resolve the schema bytes of the schema
    /// </summary>
    /// <param name="exactReference">The full and complete reference (must include ids)</param>
    /// <param name="token">abort token</param>
    /// <returns></returns>
    /// <exception cref="SerializationException">if the registry does not have the referenced content</exception>
    public async ValueTask<Stream> ResolveSchemaBytes(IArtifactReference exactReference, CancellationToken token)
    {
        // Lookup precedence is ContentId, then GlobalId, then full coordinates. For example, a
        // reference with GlobalId 42 and an ArtifactId but no ContentId fetches by GlobalIds[42].
        // The coordinates branch needs all three of ArtifactId, GroupId and Version to be
        // non-null.
        if (exactReference.ContentId != null)
        {
            return await ResolveByContentId(exactReference, exactReference.ContentId.Value, token);
        }

        if (exactReference.GlobalId != null)
        {
            return await ResolveByGlobalId(exactReference, exactReference.GlobalId.Value, token);
        }

        if (exactReference.ArtifactId != null && exactReference.GroupId != null && exactReference.Version != null)
        {
            return await ResolveByArtifactCoordinates(exactReference, token);
        }

        // The method label "None" in the log marks that no lookup was attempted.
        if (Logger.IsEnabled(LogLevel.Warn))
        {
            Logger.Warn(ResolveSchemaBytesFailureTemplate, args: [exactReference.ToString(), "None", "reference lacks required identifiers"]);
        }

        throw new SerializationException($"Unable to resolve schema bytes. The reference lacks the required identifiers needed to query for content {exactReference}");
    }

    /// <summary>
    /// Auto register the schema with the given id
    /// </summary>
    /// <param name="rawSchema">the raw schema</param>
    /// <param name="artifactType"></param>
    /// <param name="contentType">description of the content (i.e. "application/json" for JsonSchema)</param>
    /// <param name="destination">where to put the content</param>
    /// <param name="token"></param>
    /// <returns>full complete reference to the registered content</returns>
    public async ValueTask<IArtifactReference> AutoRegister(byte[] rawSchema, string artifactType, string contentType, ArtifactCoordinates destination,
        IfArtifactExists ifExists, CancellationToken token)
    {
        // All arguments are checked before the request body is built. The body carries the schema
        // as text, so rawSchema is decoded as UTF-8, and the first version's Name is set to the
        // artifact id.
        ValidateAutoRegisterArgs(rawSchema, artifactType, contentType, destination, ifExists);

        CreateArtifact artifactRequestBody = new CreateArtifact
        {
            ArtifactId = destination.ArtifactId,
            ArtifactType = artifactType,
            FirstVersion = new CreateVersion
            {
                Version = destination.Version,
                Name = destination.ArtifactId,
                Content = new VersionContent
                {
                    Content = System.Text.Encoding.UTF8.GetString(rawSchema),
                    ContentType = contentType
                }
            }
        };

        CreateArtifactResponse? response;
        try
        {
            response = await Client
                .Groups[destination.GroupId ?? "default"]
                .Artifacts
                .PostAsync(artifactRequestBody, cfg =>
                {
                    // ifExists is passed through to the registry to decide how an existing
                    // artifact is handled; the value was already checked to be a declared enum
                    // member.
                    cfg.QueryParameters.IfExistsAsIfArtifactExists = ifExists;
                    cfg.QueryParameters.Canonical = true;
                }, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(AutoRegisterFailureTemplate, args: [destination.GroupId, destination.ArtifactId, ex.Message]);
            }

            throw new SerializationException($"Failed to auto register schema for {destination}", ex);
        }

        VersionMetaData? version = ValidateAutoRegisterResponse(response, destination);
        // GroupId is copied as returned, without the "default" substitution used on the resolve
        // paths.
        return new ArtifactReference(version.GroupId, version.ArtifactId, version.Version, version.GlobalId, version.ContentId, version.Name);
    }

    private static void ValidateAutoRegisterArgs(byte[] rawSchema, string artifactType, string contentType, ArtifactCoordinates destination, IfArtifactExists ifExists)
    {
        if (rawSchema == null)
        {
            throw new ArgumentNullException(nameof(rawSchema));
        }

        if (artifactType == null)
        {
            throw new ArgumentNullException(nameof(artifactType));
        }

        if (contentType == null)
        {
            throw new ArgumentNullException(nameof(contentType));
        }

        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        // Enum.IsDefined rejects integers cast to the enum that match no declared member; for
        // example, (IfArtifactExists)99 throws ArgumentOutOfRangeException.
        if (!Enum.IsDefined(typeof(IfArtifactExists), ifExists))
        {
            throw new ArgumentOutOfRangeException(nameof(ifExists), ifExists, null);
        }
    }

    /// <summary>
    /// Checks run in order: response, version metadata, GlobalId, then ContentId. On success the
    /// returned metadata is guaranteed to have both ids.
    /// </summary>
    internal static VersionMetaData ValidateAutoRegisterResponse(CreateArtifactResponse? response, ArtifactCoordinates destination)
    {
        if (response == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(AutoRegisterNullResponseTemplate, args: [destination.GroupId, destination.ArtifactId]);
            }

            throw new SerializationException($"Failed to auto register schema for {destination}. Null response from registry.");
        }

        if (response.Version == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(AutoRegisterNullVersionTemplate, args: [destination.GroupId, destination.ArtifactId]);
            }

            throw new SerializationException($"Failed to auto register schema for {destination}. No version metadata in response.");
        }

        VersionMetaData version = response.Version;
        if (version.GlobalId == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(AutoRegisterNullGlobalIdTemplate, args: [destination.GroupId, destination.ArtifactId]);
            }

            throw new SerializationException($"Failed to auto register schema for {destination}. Registry response is missing GlobalId.");
        }

        if (version.ContentId == null)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(AutoRegisterNullContentIdTemplate, args: [destination.GroupId, destination.ArtifactId]);
            }

            throw new SerializationException($"Failed to auto register schema for {destination}. Registry response is missing ContentId.");
        }

        return version;
    }


    /// <summary>
    /// The three byte-fetch helpers share one pattern and differ only in endpoint and in the method
    /// label written to the log, which identifies the lookup that failed.
    /// </summary>
    private async ValueTask<Stream> ResolveByContentId(IArtifactReference reference, long contentId, CancellationToken token)
    {
        try
        {
            return await Client.Ids.ContentIds[contentId].GetAsync(null, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveSchemaBytesFailureTemplate, args: [reference.ToString(), "ContentId", ex.Message]);
            }

            throw new SerializationException($"Failed to resolve schema bytes for {reference} by ContentId", ex);
        }
    }

    private async ValueTask<Stream> ResolveByGlobalId(IArtifactReference reference, long globalId, CancellationToken token)
    {
        try
        {
            return await Client.Ids.GlobalIds[globalId].GetAsync(null, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveSchemaBytesFailureTemplate, args: [reference.ToString(), "GlobalId", ex.Message]);
            }

            throw new SerializationException($"Failed to resolve schema bytes for {reference} by GlobalId", ex);
        }
    }

    /// <summary>
    /// Reached from ResolveSchemaBytes only when GroupId is non-null, so the "default" fallback
    /// applies only to other callers.
    /// </summary>
    private async ValueTask<Stream> ResolveByArtifactCoordinates(IArtifactReference reference, CancellationToken token)
    {
        try
        {
            return await Client.Groups[reference.GroupId ?? "default"].Artifacts[reference.ArtifactId].Versions[reference.Version].Content
                .GetAsync(null, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            if (Logger.IsEnabled(LogLevel.Warn))
            {
                Logger.Warn(ResolveSchemaBytesFailureTemplate, args: [reference.ToString(), "ArtifactCoordinate", ex.Message]);
            }

            throw new SerializationException($"Failed to resolve schema bytes for {reference} by Artifact Coordinate", ex);
        }
    }
}

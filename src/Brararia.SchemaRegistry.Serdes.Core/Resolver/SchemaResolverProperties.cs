using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    public class SchemaResolverProperties : BaseProperties
    {
        public enum IfArtifactExists
        {
            /// <summary>
            /// Fail, if an artifact with the same ID already exists.
            /// </summary>
            Fail,
            /// <summary>
            /// Create a new version of the artifact, if an artifact with the same ID already exists.
            /// </summary>
            CreateVersion,
            /// <summary>
            /// Return the existing artifact's version, if an artifact with the same ID already exists.
            /// </summary>
            FindOrCreateVersion
        }

        /// <summary>
        /// String form of the if-exists policy, as accepted in configuration values.
        /// </summary>
        private static readonly Dictionary<string, IfArtifactExists> IfArtifactExistsMap = new Dictionary<string, IfArtifactExists>()
        {
            { "FAIL", IfArtifactExists.Fail},
            { "CREATE_VERSION", IfArtifactExists.CreateVersion},
            { "FIND_OR_CREATE_VERSION", IfArtifactExists.FindOrCreateVersion}
        };
        /// <summary>
        /// Defaults fill only keys absent from the caller's dictionary; there is no default for the
        /// registry URL.
        /// </summary>
        protected virtual IDictionary<string, object?> GetDefaults()
        {
            return new Dictionary<string, object?>()
            {
                { "brararia.registry.validate-certificate", true },
                { "brararia.registry.validate-certificate-hostname", true },
                { "brararia.registry.trust-store.certificates", new X509Certificate2Collection() },
                { "brararia.registry.artifact-resolver-strategy", typeof(BrarariaTopicIdStrategy<,>) },
                { "brararia.registry.find-latest", false },

                { "brararia.registry.cache.cache-latest", true },
                { "brararia.registry.cache.artifact-ttl-ms", 30 * 1000 },
                { "brararia.registry.cache.use-cached-on-error", false },

                { "brararia.registry.request.attempts", 3L },
                { "brararia.registry.request.attempt-backoff-ms", 500 },

                { "brararia.registry.network-trace.enabled", false },
                { "brararia.registry.network-trace.max-log-size", 10 * 1024 },

                { "brararia.registry.auto-register-artifact", false },
                { "brararia.registry.auto-register-artifact-if-exists", IfArtifactExists.FindOrCreateVersion },
            };
        }

        private X509Certificate2Collection? _trustStore = new X509Certificate2Collection();

        protected SchemaResolverProperties(IDictionary<string, object?> configuration) : base()
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // A copy, so filling in defaults never changes the caller's dictionary.
            config = new Dictionary<string, object?>(configuration);
        }

        /// <summary>
        /// Defaults must be merged before LoadFromConfig reads the values.
        /// </summary>
        protected void Initialize()
        {
            foreach (var kvp in GetDefaults().Where(kvp => !config.ContainsKey(kvp.Key)))
            {
                config[kvp.Key] = kvp.Value;
            }
            LoadFromConfig();
        }

        /// <summary>
        /// The constructor is protected so the only way in from outside is through this factory,
        /// which always initialises.
        /// </summary>
        public static SchemaResolverProperties FromDictionary(IDictionary<string, object?> configuration)
        {
            var props = new SchemaResolverProperties(configuration);
            props.Initialize();
            return props;
        }

        protected virtual void LoadFromConfig()
        {
            RegistryUrl = GetString("brararia.registry.url");
            Username = GetStringNullable("brararia.registry.auth.username");
            Password = GetStringNullable("brararia.registry.auth.password");
            ValidateCertificate = GetBoolean("brararia.registry.validate-certificate");
            ValidateCertificateHostName = GetBoolean("brararia.registry.validate-certificate-hostname");
            TrustStore = getX509Certificate2Collection("brararia.registry.trust-store.certificates");

            ExplicitArtifactArtifactId = GetStringNullable("brararia.registry.artifact.explicit-artifact-id");
            ExplicitArtifactGroupId = GetStringNullable("brararia.registry.artifact.explicit-group-id");
            ExplicitArtifactVersion = GetStringNullable("brararia.registry.artifact.explicit-version");
            FindLatestArtifact = GetBoolean("brararia.registry.find-latest");
            StrategyTopicProfile = GetBrarariaTopicProfileNullable("brararia.registry.strategy-topic-profile");
            ArtifactReferenceResolverStrategyType = GetType("brararia.registry.artifact-resolver-strategy");

            CacheLatest = GetBoolean("brararia.registry.cache.cache-latest");
            CacheTtl = GetTimeSpanNonNegative("brararia.registry.cache.artifact-ttl-ms");
            UseCachedOnError = GetBoolean("brararia.registry.cache.use-cached-on-error");

            RequestAttempts = GetLongPositive("brararia.registry.request.attempts");
            RequestAttemptBackoff = GetTimeSpanNonNegative("brararia.registry.request.attempt-backoff-ms");

            NetworkTraceEnabled = GetBoolean("brararia.registry.network-trace.enabled");
            NetworkTraceMaxLogSize = GetInt("brararia.registry.network-trace.max-log-size");

            AutoRegisterArtifact = GetBoolean("brararia.registry.auto-register-artifact");
            SchemaLocation = GetStringNullable("brararia.registry.schema-location"); 
            AutoRegisterArtifactIfExists = GetEnum("brararia.registry.auto-register-artifact-if-exists", IfArtifactExistsMap); 
        }

        /// <summary>
        /// Registry URL of the schema registry
        /// </summary>
        public string? RegistryUrl { get; private set; }

        /// <summary>
        /// Username to use for authentication
        /// </summary>
        public string? Username { get; private set; }
        /// <summary>
        /// Password to use for authentication
        /// </summary>
        public string? Password { get; private set; }
        /// <summary>
        /// Validate server certificate
        /// </summary>
        public bool ValidateCertificate { get; private set; }
        /// <summary>
        /// Validate server certificate hostname
        /// </summary>
        public bool ValidateCertificateHostName { get; private set; }
        /// <summary>
        /// Trusted certificates used to validate the server certificate
        /// </summary>
        public X509Certificate2Collection? TrustStore {
            // Every read returns a new collection, so callers can change it without affecting the
            // stored one.
            get
            {
                // get a copy or it could havoc a shared list
                X509Certificate2Collection? copyTrustStore = new X509Certificate2Collection();
                copyTrustStore.AddRange(_trustStore);
                return copyTrustStore;
            }
            private set
            {
                _trustStore = value;
            }
        }

        /// <summary>
        /// Use this explicit artifact ID when registering the artifact. 
        /// </summary>
        public string? ExplicitArtifactArtifactId { get; private set; }
        /// <summary>
        /// Use this explicit group ID when registering the artifact. 
        /// </summary>
        public string? ExplicitArtifactGroupId { get; private set; }
        /// <summary>
        /// Use this explicit artifact version when registering the artifact. 
        /// </summary>
        public string? ExplicitArtifactVersion { get; private set; }

        /// <summary>
        /// Find schemas for the records using a lookup into schema registry for the latest schema
        /// </summary>
        public bool FindLatestArtifact { get; private set; }

        /// <summary>
        /// Used by <c>BrarariaTopicIdStrategy</c> to determine the artifact ID from a message attachment ID for a given record
        /// </summary>
        public IBrarariaTopicProfile? StrategyTopicProfile { get; private set; }

        private IBrarariaTopicProfile? GetBrarariaTopicProfileNullable(string key)
        {
            // A missing key and a null value are both treated as having no profile.
            if (!config.TryGetValue(key, out var value) || value == null)
            {
                return null;
            }
            if (value is IBrarariaTopicProfile profile)
            {
                return profile;
            }
            throw new ArgumentException($"Property '{key}' is not of type {nameof(IBrarariaTopicProfile)}");
        }

        /// <summary>
        /// Artifact Resolver Strategy type
        /// </summary>
        public Type? ArtifactReferenceResolverStrategyType { get; private set; }
        public static IArtifactReferenceResolverStrategy<T, S> CreateArtifactReferenceResolverStrategy<T, S>(Type? strategyType) 
        {
            if (strategyType == null)
            {
                throw new ArgumentNullException(nameof(strategyType));
            }
            // A generic definition with a single type parameter is closed over the record type
            // only; anything else receives both the record and schema types.
            Type[] types = strategyType.IsGenericTypeDefinition && strategyType.GetGenericArguments().Length == 1
                    ? new[] { typeof(T) }
                    : new[] { typeof(T), typeof(S) };

            return CreateInstance<IArtifactReferenceResolverStrategy<T, S>>(
                strategyType, 
                types,
                "artifact reference resolver strategy");
        }

        /// <summary>
        /// Cache the latest fetched artifact, making it the default one used for later communications
        /// </summary>
        public bool CacheLatest { get; private set; }
        /// <summary>
        /// Cache TTL for each artifact
        /// </summary>
        public TimeSpan CacheTtl { get; private set; }
        /// <summary>
        /// Handle an error in schema lookup from schema registry using the cached artifact rather than failing
        /// </summary>
        public bool UseCachedOnError { get; private set; }
        /// <summary>
        /// Number of attempts when calling schema registry
        /// </summary>
        public long RequestAttempts { get; private set; }
        /// <summary>
        /// Backoff between retries when calling schema registry
        /// </summary>
        public TimeSpan RequestAttemptBackoff { get; private set; }
        /// <summary>
        /// Enable network trace for troubleshooting
        /// </summary>
        public bool NetworkTraceEnabled { get; private set; }
        /// <summary>
        /// Limit the amount of network trace messages to this
        /// </summary>
        public int NetworkTraceMaxLogSize { get; private set; }
        /// <summary>
        /// Automatically register the artifact for the record schema
        /// </summary>
        public bool AutoRegisterArtifact { get; private set; }
        /// <summary>
        /// GetSchemaFromLocation location to specify when looking up a schema using an ISchemaLocationReader
        /// </summary>
        public string? SchemaLocation { get; private set; }
        /// <summary>
        /// How to handle artifact auto-registration when it already exists
        /// </summary>
        public IfArtifactExists AutoRegisterArtifactIfExists { get; private set; }

    }
}

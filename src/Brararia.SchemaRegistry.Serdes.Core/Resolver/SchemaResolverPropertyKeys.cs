/*
 * Holds the string keys under which resolver settings are looked up. The keys are grouped into
 * registry connection, artifact resolution, caching, retrieval attempts, network tracing and
 * registration. Every key starts with the "brararia.registry." prefix. The values are compile-time
 * constants, so code that references them has the literal copied in at build time.
 */
namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Public but not instantiable from outside because the constructor is protected, so it serves
    /// as a holder of constants that a subclass can extend with more keys.
    /// </summary>
    public class SchemaResolverPropertyKeys
    {
        // Registry Options
        public const string RegistryUrl = "brararia.registry.url";
        public const string AuthUsername = "brararia.registry.auth.username";
        /// <summary>
        /// The constant is only the key name; the password itself arrives as the value stored under
        /// it.
        /// </summary>
        public const string AuthPassword = "brararia.registry.auth.password";
        public const string ValidateCertificate = "brararia.registry.validate-certificate";
        public const string ValidateCertificateHostName = "brararia.registry.validate-certificate-hostname";
        public const string TrustStore = "brararia.registry.trust-store.certificates";

        // Artifact Resolution Options
        public const string ExplicitArtifactArtifactId = "brararia.registry.artifact.explicit-artifact-id";
        public const string ExplicitArtifactGroupId = "brararia.registry.artifact.explicit-group-id";
        public const string ExplicitArtifactVersion = "brararia.registry.artifact.explicit-version";
        public const string FindLatestArtifact = "brararia.registry.find-latest";
        public const string StrategyTopicProfile = "brararia.registry.strategy-topic-profile";
        public const string ArtifactResolverStrategy = "brararia.registry.artifact-resolver-strategy";

        // Artifact Caching Options
        public const string CacheLatest = "brararia.registry.cache.cache-latest";
        public const string CacheTtlMs = "brararia.registry.cache.artifact-ttl-ms";
        public const string UseCachedOnError = "brararia.registry.cache.use-cached-on-error";

        // Schema Retrieval Options
        public const string RequestAttempts = "brararia.registry.request.attempts";
        public const string RequestAttemptBackoffMs = "brararia.registry.request.attempt-backoff-ms";

        // Network trace logging properties
        public const string NetworkTraceEnabled = "brararia.registry.network-trace.enabled";
        /// <summary>
        /// The handler's option of the same name is an int byte count, where zero or less turns the
        /// body size cap off.
        /// </summary>
        public const string NetworkTraceMaxLogSize = "brararia.registry.network-trace.max-log-size";

        // Schema Registration Options
        public const string AutoRegisterArtifact = "brararia.registry.auto-register-artifact";
        public const string SchemaLocation = "brararia.registry.schema-location";
        public const string AutoRegisterArtifactIfExists = "brararia.registry.auto-register-artifact-if-exists";

        protected SchemaResolverPropertyKeys()
        {
        }
    }

}

/*
 * Translates the tool's schema-registry settings from ClientProperties into a dictionary keyed by
 * the registry property names. Each setting is copied only when it differs from its unset form (a
 * non-empty string, a set flag, or a number other than -1), so settings left unset produce no key
 * at all. Some values are reshaped on the way: the trust-store directory becomes a loaded
 * certificate collection, the topic profile string becomes a profile object, header identifiers
 * and the if-exists action become enum values, and the Avro encoding is upper-cased. An invalid
 * header identifier throws, while an unknown if-exists action is only logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.Core.Logging;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes
{
    internal static class SerdesUtils
    {
        private static readonly PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Builds a new dictionary per call; every key appears in at most one Add, so Add never
        /// meets a duplicate. clientId is used only to tag the trust-store log messages.
        /// </summary>
        public static IDictionary<string,object> ConvertRuntimePropsToSerdesProps(ClientProperties clientProps, string clientId = null)
        {
            Dictionary<string, object> serdesProps = new Dictionary<string, object>();

            // Schema Registry URL
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryUrl))
            {
                serdesProps.Add("brararia.registry.url", clientProps.SchemaRegistryUrl);
            }

            // Schema Registry Username
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryUsername))
            {
                serdesProps.Add("brararia.registry.auth.username", clientProps.SchemaRegistryUsername);
            }

            // Schema Registry Password
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryPassword))
            {
                serdesProps.Add("brararia.registry.auth.password", clientProps.SchemaRegistryPassword);
            }

            // Schema Registry SSL Validate Certificate (inverted from disable)
            if (clientProps.SchemaRegistryDisableCertValidation)
            {
                // The registry key is the inverse of the flag, so only false is ever written; with
                // the flag off the key is absent rather than true.
                serdesProps.Add("brararia.registry.validate-certificate", false);
            }

            // Schema Registry Trust Store (load certificates from directory into a collection)
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryTrustStoreDir))
            {
                // A missing directory yields an empty collection, and files that fail to load as
                // certificates are skipped, so this key can be present with no certificates in it.
                X509Certificate2Collection certCollection =
                    CertificateUtils.LoadCertificatesFromDirectory(
                        clientProps.SchemaRegistryTrustStoreDir,
                        clientId,
                        "Schema Registry Trust Store");
                serdesProps.Add("brararia.registry.trust-store.certificates", certCollection);
            }

            // Schema Registry Find Latest (boolean - include only if true)
            if (clientProps.SchemaRegistryFindLatestArtifact)
            {
                serdesProps.Add("brararia.registry.find-latest", true);
            }

            // Schema Registry Artifact Resolver Strategy
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryResolverStrategy))
            {
                serdesProps.Add("brararia.registry.artifact-resolver-strategy", clientProps.SchemaRegistryResolverStrategy);
            }

            // Schema Registry Version Override
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryVersionOverride))
            {
                serdesProps.Add("brararia.registry.artifact.explicit-version", clientProps.SchemaRegistryVersionOverride);
            }

            // Schema Registry Artifact ID Override
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryArtifactIdOverride))
            {
                serdesProps.Add("brararia.registry.artifact.explicit-artifact-id", clientProps.SchemaRegistryArtifactIdOverride);
            }

            // Schema Registry Group ID Override
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryGroupIdOverride))
            {
                serdesProps.Add("brararia.registry.artifact.explicit-group-id", clientProps.SchemaRegistryGroupIdOverride);
            }

            // Schema Registry Topic Profile
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryTopicProfile))
            {
                // Parsing happens here, so a malformed profile string fails while the map is being
                // built; ParseTopicProfile describes the expected pairs.
                serdesProps.Add("brararia.registry.strategy-topic-profile", ParseTopicProfile(clientProps.SchemaRegistryTopicProfile));
            }

            // Schema Registry Schema Header Identifiers
            if (clientProps.SchemaRegistrySchemaHeaderIdentifiers != null && clientProps.SchemaRegistrySchemaHeaderIdentifiers.Length > 0)
            {
                // A set, so listing an identifier twice, as in "schema_id, SCHEMA_ID", adds
                // SchemaId once.
                HashSet<SchemaHeaderId> identifiers = new HashSet<SchemaHeaderId>();
                foreach (string id in clientProps.SchemaRegistrySchemaHeaderIdentifiers)
                {
                    // Each entry is trimmed and upper-cased before matching, so "
                    // schema_id_string" maps to SchemaIdString; an entry must not be null, since
                    // Trim is called on it.
                    var upperCaseId = id.Trim().ToUpperInvariant();
                    switch (upperCaseId)
                    {
                        case "SCHEMA_ID":
                            identifiers.Add(SchemaHeaderId.SchemaId);
                            break;
                        case "SCHEMA_ID_STRING":
                            identifiers.Add(SchemaHeaderId.SchemaIdString);
                            break;
                        default:
                            // One bad entry aborts the whole conversion; identifiers already
                            // collected are dropped along with the dictionary.
                            throw new System.ArgumentException($"Invalid schema header identifier: {id}. Valid values are: SCHEMA_ID, SCHEMA_ID_STRING");
                    }
                }
                serdesProps.Add("brararia.registry.schema-header-identifiers", identifiers);
            }

            // Schema Registry Cache TTL
            if (clientProps.SchemaRegistryCacheTTL != -1)
            {
                // -1 marks the TTL as unset; any other value, including 0 or another negative
                // number, is passed on unchanged.
                serdesProps.Add("brararia.registry.cache.artifact-ttl-ms", clientProps.SchemaRegistryCacheTTL);
            }

            // Schema Registry No Cache Latest
            if (clientProps.SchemaRegistryNoCacheLatest)
            {
                // Like the other disable-style flags, this only ever writes false; leaving the
                // flag off adds no key.
                serdesProps.Add("brararia.registry.cache.cache-latest", false);
            }

            // Schema Registry Use Cached On Error
            if (clientProps.SchemaRegistryUseCachedOnError)
            {
                serdesProps.Add("brararia.registry.cache.use-cached-on-error", true);
            }

            // Schema Registry Request Attempts
            if (clientProps.SchemaRegistryRequestAttempts != -1)
            {
                // Attempts and backoff use the same -1 convention as the TTL and are checked
                // separately, so a backoff can be sent without an attempt count.
                serdesProps.Add("brararia.registry.request.attempts", clientProps.SchemaRegistryRequestAttempts);
            }

            // Schema Registry Request Backoff Ms
            if (clientProps.SchemaRegistryRequestBackoffMs != -1)
            {
                serdesProps.Add("brararia.registry.request.attempt-backoff-ms", clientProps.SchemaRegistryRequestBackoffMs);
            }

            // Schema Registry Disable Schema Validation
            if (clientProps.SchemaRegistryDisableSchemaValidation)
            {
                // This key belongs to JSON Schema validation rather than the registry client, yet
                // it is added under the same conditions as the rest.
                serdesProps.Add("brararia.jsonschema.validate-schema", false);
            }

            // Check if internal logging is set to debug
            if (LoggerConfiguration.LogLevel == Brararia.SchemaRegistry.Serdes.Core.Logging.LogLevel.Debug)
            {
                // Ability to see the contents of HTTP messages sent and received for debugging purposes
                serdesProps.Add("brararia.registry.network-trace.enabled", true);
            }

            // Schema Registry Auto Register Artifact
            if (clientProps.SchemaRegistryAutoRegisterArtifact)
            {
                serdesProps.Add("brararia.registry.auto-register-artifact", true);
            }

            // Schema Registry Auto Register If Exists Action
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryAutoRegisterIfExistsAction))
            {
                // Matching ignores case: "Find" becomes FindOrCreateVersion and "CREATE" becomes
                // CreateVersion.
                switch (clientProps.SchemaRegistryAutoRegisterIfExistsAction.ToLowerInvariant())
                {
                    case "fail":
                        serdesProps.Add("brararia.registry.auto-register-artifact-if-exists", SchemaResolverProperties.IfArtifactExists.Fail);
                        break;
                    case "create":
                        serdesProps.Add("brararia.registry.auto-register-artifact-if-exists", SchemaResolverProperties.IfArtifactExists.CreateVersion);
                        break;
                    case "find":
                        serdesProps.Add("brararia.registry.auto-register-artifact-if-exists", SchemaResolverProperties.IfArtifactExists.FindOrCreateVersion);
                        break;
                    default:
                        // An unknown action does not stop the conversion: it is logged, and no
                        // if-exists key is added, unlike a bad header identifier, which throws.
                        logger.Warn("Invalid value for -srara: '{0}'. Valid values are: fail, create, find", clientProps.SchemaRegistryAutoRegisterIfExistsAction);
                        break;
                }
            }

            // Schema Registry Schema Location
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistrySchemaLocation))
            {
                serdesProps.Add("brararia.registry.schema-location", clientProps.SchemaRegistrySchemaLocation);
            }

            // Schema Registry Avro Encoding
            if (!string.IsNullOrEmpty(clientProps.SchemaRegistryAvroEncoding))
            {
                // Upper-cased before it is stored, so "binary" is passed as "BINARY"; the value is
                // not checked against any list here.
                serdesProps.Add("brararia.avro.encoding", clientProps.SchemaRegistryAvroEncoding.ToUpperInvariant());
            }

            return serdesProps;
        }
        /// <summary>
        /// Parse the topic profile string into an IBrarariaTopicProfile object.
        /// </summary>
        /// <param name="value">Topic profile string of the form "topic1,artifactId1,topic2,artifactId2,...". The artifactId can be "NULL" to indicate no artifact mapping for that topic.</param>
        private static IBrarariaTopicProfile ParseTopicProfile(string value)
        {
            // Reads the tokens two at a time as topic and artifact ID: "a/b,art1,c/d,NULL" gives a
            // mapping from a/b to art1 and a mapping for c/d with no artifact ID. Tokens are not
            // trimmed, so a space after a comma stays part of the name, and the token count must
            // be even, since with an odd count tokens[i + 1] runs past the end and throws
            // IndexOutOfRangeException.
            String[] tokens = value.Split(',');
            BrarariaTopicProfile profile = BrarariaTopicProfile.Create();
            for (int i = 0; i < tokens.Length; i += 2)
            {
                string topic = tokens[i];
                string artifactId = tokens[i + 1];
                // The marker is compared ignoring case, so "null" and "Null" also mean no artifact
                // ID.
                if (artifactId.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                {
                    // Add a mapping with no artifact ID
                    profile.Add(BrarariaTopicArtifactMapping.Create(topic));
                }
                else
                {
                    // Add a mapping with the specified artifact ID
                    profile.Add(BrarariaTopicArtifactMapping.Create(topic, artifactId));
                }
            }
            return profile;
        }
    }
}

/*
 * These tests drive serialization and deserialization through TextSerializer and TextDeserializer
 * against a registry server that the base class starts for each test. Each Serialize call builds a
 * new serializer, so what the registry holds decides the outcome rather than anything a serializer
 * cached. The headers a serialize call writes are then passed to deserializers. The tests cover
 * auto-registration policies, latest-version lookup, retries with backoff, cache TTL and
 * topic-profile mapping, checking each through the artifact ids, versions, content ids and
 * exceptions that result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Brararia.Serdes;
using Xunit;

namespace Sdkperf.Tests.SchemaRegistry
{
    /// <summary>
    /// The serde base, DefaultSchemaResolver and SchemaRegistryClient against the registry
    /// stand-in on a free loopback port.
    /// </summary>
    public sealed class SchemaResolverTests : RegistryTests
    {
        private const string SchemaA = "{\"type\":\"record\",\"name\":\"A\"}";
        private const string SchemaB = "{\"type\":\"record\",\"name\":\"B\"}";

        /// <summary>
        /// Sets the values on the dictionary it is given and returns that same dictionary, so a
        /// call can wrap Props() inline.
        /// </summary>
        private static Dictionary<string, object> AutoRegister(Dictionary<string, object> props, string ifExists)
        {
            props[SerdePropertyKeys.AutoRegisterArtifact] = true;
            props[SerdePropertyKeys.AutoRegisterArtifactIfExists] = ifExists;
            return props;
        }

        /// <summary>
        /// Serializes with a new serializer, so no cached entry is reused; returns the headers and
        /// the resolved artifact.
        /// </summary>
        private static async Task<(Dictionary<string, object> Headers, IArtifactReference Artifact)> Serialize(
            Dictionary<string, object> props, string destination, string schema)
        {
            using var serializer = new TextSerializer();
            serializer.Configure(props);
            var headers = new Dictionary<string, object>();
            await serializer.SerializeAsync(destination, schema, headers);
            return (headers, serializer.LastLookup.Artifact);
        }

        [Fact]
        public async Task LookupByContentFindsRegisteredSchemaAndDeserializeReadsItById()
        {
            // Registers SchemaA under "lookup" as version 1; the later calls in this test depend
            // on it being there.
            var registered = await Serialize(AutoRegister(Props(), "FAIL"), "lookup", SchemaA);
            var both = new HashSet<SchemaHeaderId> { SchemaHeaderId.SchemaId, SchemaHeaderId.SchemaIdString };
            // Auto-registration is off here, so the artifact can only be found by looking up its
            // content; both header kinds are asked for so both can be checked.
            var found = await Serialize(Props((SerdePropertyKeys.SchemaHeaderIdentifiers, both)), "lookup", SchemaA);

            // The numeric header holds the content id, and the string header holds the same id as
            // text.
            Assert.Equal(registered.Artifact.ContentId, found.Headers[SerdeHeaders.SchemaId]);
            Assert.Equal(registered.Artifact.ContentId.ToString(), found.Headers[SerdeHeaders.SchemaIdString]);
            Assert.Equal("lookup", found.Artifact.ArtifactId);
            // SchemaB was never registered and nothing may register it, so the content lookup
            // fails.
            await Assert.ThrowsAsync<SerializationException>(() => Serialize(Props(), "lookup", SchemaB));

            using var deserializer = new TextDeserializer();
            deserializer.Configure(Props());
            Assert.Equal(SchemaA, await deserializer.DeserializeAsync("lookup", default, found.Headers));
            // Even with only the string header present, the deserializer resolves the schema by
            // id.
            var textOnly = new Dictionary<string, object> { [SerdeHeaders.SchemaIdString] = found.Headers[SerdeHeaders.SchemaIdString] };
            Assert.Equal(SchemaA, await deserializer.DeserializeAsync("lookup", default, textOnly));
            // With no id header at all, there is nothing to resolve, so deserialization throws.
            await Assert.ThrowsAsync<SerializationException>(() => deserializer.DeserializeAsync("lookup", default, new Dictionary<string, object>()));
        }

        [Fact]
        public async Task AutoRegisterFollowsIfExistsPolicy()
        {
            // The FAIL policy creates the artifact when it is missing but refuses new content for
            // an existing artifact, as the next line shows.
            var first = await Serialize(AutoRegister(Props(), "FAIL"), "policy", SchemaA);
            Assert.Equal("1", first.Artifact.Version);
            await Assert.ThrowsAsync<SerializationException>(() => Serialize(AutoRegister(Props(), "FAIL"), "policy", SchemaB));

            // CREATE_VERSION adds version 2 with its own content id.
            var created = await Serialize(AutoRegister(Props(), "CREATE_VERSION"), "policy", SchemaB);
            Assert.Equal("2", created.Artifact.Version);
            Assert.NotEqual(first.Artifact.ContentId, created.Artifact.ContentId);

            // FIND_OR_CREATE_VERSION matches SchemaA to version 1 and returns its global id
            // instead of adding a version 3.
            var existing = await Serialize(AutoRegister(Props(), "FIND_OR_CREATE_VERSION"), "policy", SchemaA);
            Assert.Equal("1", existing.Artifact.Version);
            Assert.Equal(first.Artifact.GlobalId, existing.Artifact.GlobalId);
        }

        [Fact]
        public async Task FindLatestPicksNewestVersion()
        {
            await Serialize(AutoRegister(Props(), "CREATE_VERSION"), "latest", SchemaA);
            var newest = await Serialize(AutoRegister(Props(), "CREATE_VERSION"), "latest", SchemaB);

            // With FindLatestArtifact the newest version is returned even though the record
            // carries SchemaA, which is version 1.
            var found = await Serialize(Props((SerdePropertyKeys.FindLatestArtifact, true)), "latest", SchemaA);
            Assert.Equal("2", found.Artifact.Version);
            Assert.Equal(newest.Artifact.ContentId, found.Headers[SerdeHeaders.SchemaId]);
        }

        [Fact]
        public async Task UnknownContentIdFailsAfterConfiguredRetries()
        {
            using var deserializer = new TextDeserializer();
            // Three attempts with 200 ms between them means two waits, so the call takes at least
            // 2 × 200 = 400 ms before it fails.
            deserializer.Configure(Props((SerdePropertyKeys.RequestAttempts, 3), (SerdePropertyKeys.RequestAttemptBackoffMs, 200)));
            // No content id 999 exists on the registry for this test, so every attempt fails.
            var headers = new Dictionary<string, object> { [SerdeHeaders.SchemaId] = 999L };

            var watch = Stopwatch.StartNew();
            await Assert.ThrowsAsync<SerializationException>(() => deserializer.DeserializeAsync("t", default, headers));
            Assert.True(watch.ElapsedMilliseconds >= 400, $"two backoffs expected, took {watch.ElapsedMilliseconds} ms");
        }

        [Fact]
        public async Task CachedEntryIsServedWithoutRequestUntilTtlPasses()
        {
            var registered = await Serialize(AutoRegister(Props(), "FAIL"), "cached", SchemaA);
            // Both load the entry while the registry is up: one keeps it far longer than the test
            // runs, the other only briefly.
            using var lasting = new TextDeserializer();
            // A single attempt makes a request to the stopped server fail at once instead of
            // retrying.
            lasting.Configure(Props((SerdePropertyKeys.CacheTtlMs, 60000), (SerdePropertyKeys.RequestAttempts, 1)));
            using var brief = new TextDeserializer();
            brief.Configure(Props((SerdePropertyKeys.CacheTtlMs, 300), (SerdePropertyKeys.RequestAttempts, 1)));
            Assert.Equal(SchemaA, await lasting.DeserializeAsync("cached", default, registered.Headers));
            Assert.Equal(SchemaA, await brief.DeserializeAsync("cached", default, registered.Headers));
            // The brief entry was stored before its read returned, so it has expired 300 ms from here.
            var watch = Stopwatch.StartNew();

            // With the registry gone, only the cache can answer.
            server.Dispose();
            // The entry with the 60 s TTL is still live, so it is returned without any request.
            Assert.Equal(SchemaA, await lasting.DeserializeAsync("cached", default, registered.Headers));

            // Waits until 350 ms have passed since the watch started, 50 ms beyond the 300 ms TTL;
            // for example, with 20 ms already elapsed it waits 330 ms.
            await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, 350 - watch.ElapsedMilliseconds)));
            // The expired entry forces a request, the server is gone, and the single attempt
            // fails.
            await Assert.ThrowsAsync<SerializationException>(() => brief.DeserializeAsync("cached", default, registered.Headers));
        }

        [Fact]
        public async Task TopicProfileMapsWildcardsAndFailsWithoutMatch()
        {
            var profile = BrarariaTopicProfile.Create();
            // Going by the asserts below, "*" matches exactly one level, so "orders/eu/new" maps
            // to "orders".
            profile.Add(BrarariaTopicArtifactMapping.Create("orders/*/new", "orders"));
            // Going by the asserts below, ">" matches the trailing levels, so "audit/eu/x" maps to
            // "audit".
            profile.Add(BrarariaTopicArtifactMapping.Create("audit/>", "audit"));
            var props = AutoRegister(Props((SerdePropertyKeys.StrategyTopicProfile, profile)), "FIND_OR_CREATE_VERSION");

            Assert.Equal("orders", (await Serialize(props, "orders/eu/new", SchemaA)).Artifact.ArtifactId);
            Assert.Equal("audit", (await Serialize(props, "audit/eu/x", SchemaB)).Artifact.ArtifactId);
            // "orders/eu/x/new" has two levels where "*" allows one, and no mapping matches it, so
            // the strategy throws.
            await Assert.ThrowsAsync<ArgumentException>(() => Serialize(props, "orders/eu/x/new", SchemaA));
        }
    }
}

/*
 * Checks that AvroSerializer and AvroDeserializer round-trip one fixed generic record through the
 * in-memory registry server. Props layers the encoding type over the base class's settings.
 * Serialize makes a fresh serializer for each call, configures it, writes User() to the given
 * destination and fills the headers dictionary the caller passes in. The encoding test hands those
 * headers to the deserializer, and the strategy test compares the schema id header of two writes
 * to show that both reached the same artifact.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Avro;
using Avro.Generic;
using Brararia.SchemaRegistry.Serdes.Avro;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.Serdes;
using Sdkperf.Tests.SchemaRegistry;
using Xunit;

namespace Sdkperf.Tests.Avro
{
    /// <summary>
    /// AvroSerializer and AvroDeserializer against the registry stand-in on a free loopback port.
    /// </summary>
    public sealed class AvroSerdesTests : RegistryTests
    {
        /// <summary>
        /// Record com.acme.User with a string name, an int age, and an email that is a union of
        /// null and string; the second test's explicit group and artifact id match this namespace
        /// and name.
        /// </summary>
        private static readonly RecordSchema UserSchema = (RecordSchema)Schema.Parse(
            "{\"type\":\"record\",\"name\":\"User\",\"namespace\":\"com.acme\",\"fields\":[" +
            "{\"name\":\"name\",\"type\":\"string\"},{\"name\":\"age\",\"type\":\"int\"}," +
            "{\"name\":\"email\",\"type\":[\"null\",\"string\"]}]}");

        /// <summary>
        /// The encoding is set after the base settings, so it replaces any EncodingType passed
        /// among them.
        /// </summary>
        private Dictionary<string, object> Props(string encoding, params (string Key, object Value)[] settings)
        {
            var props = Props(settings);
            props[AvroPropertyKeys.EncodingType] = encoding;
            return props;
        }

        private static GenericRecord User()
        {
            var user = new GenericRecord(UserSchema);
            user.Add("name", "Ann");
            user.Add("age", 42);
            user.Add("email", "ann@example.com");
            return user;
        }

        private static async Task<byte[]> Serialize(Dictionary<string, object> props, string destination, Dictionary<string, object> headers)
        {
            using var serializer = new AvroSerializer<GenericRecord>();
            serializer.Configure(props);
            return await serializer.SerializeAsync(destination, User(), headers);
        }

        /// <summary>
        /// The reader is configured with the other encoding, so only the header lets it decode.
        /// </summary>
        [Theory]
        [InlineData("BINARY", "JSON")]
        [InlineData("JSON", "BINARY")]
        public async Task AutoRegisteredRecordRoundTripsWithEncodingFromHeader(string written, string configured)
        {
            var headers = new Dictionary<string, object>();
            byte[] payload = await Serialize(Props(written, (SerdePropertyKeys.AutoRegisterArtifact, true)), "users", headers);
            Assert.Equal(written, headers[AvroHeaders.EncodingType]);

            using var deserializer = new AvroDeserializer<GenericRecord>();
            deserializer.Configure(Props(configured));
            // The record read back must equal a freshly built User(), so name, age and email all
            // have to survive the round trip.
            Assert.Equal(User(), await deserializer.DeserializeAsync("users", payload, headers));

            // Only the encoding header is removed while the payload and the other headers stay, so
            // the failure that follows shows the success above came from that header.
            headers.Remove(AvroHeaders.EncodingType);
            await Assert.ThrowsAsync<SerializationException>(() => deserializer.DeserializeAsync("users", payload, headers));
        }

        /// <summary>
        /// The strategy is named as the settings carry it, by its assembly-qualified name; the
        /// artifact then sits under the record's namespace and name, whatever the destination.
        /// </summary>
        [Fact]
        public async Task RecordIdStrategyLoadsByAssemblyQualifiedName()
        {
            var headers = new Dictionary<string, object>();
            await Serialize(Props("BINARY", (SerdePropertyKeys.AutoRegisterArtifact, true),
                (SerdePropertyKeys.ArtifactResolverStrategy, "Brararia.SchemaRegistry.Serdes.Avro.RecordIdStrategy`1, Brararia.SchemaRegistry.Serdes.Avro")),
                "any/topic", headers);

            // This write sets no auto-register and names the artifact directly by the record's
            // namespace and name, under an unrelated destination; an equal schema id header means
            // it found what the first write registered.
            var found = new Dictionary<string, object>();
            await Serialize(Props("BINARY", (SerdePropertyKeys.ExplicitArtifactGroupId, "com.acme"),
                (SerdePropertyKeys.ExplicitArtifactArtifactId, "User")), "other", found);
            Assert.Equal(headers[SerdeHeaders.SchemaId], found[SerdeHeaders.SchemaId]);
        }
    }
}

/*
 * Round-trips JsonNode values through JsonSchemaSerializer and JsonSchemaDeserializer, both
 * configured from a temporary schema file that requires a string "name". Serialize and Deserialize
 * build, configure and dispose fresh serdes on each call, always for the destination "json". Props
 * switches auto-register and validation per call while always pointing at the same file. Dispose
 * releases the schema file after the base class's cleanup.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.JsonSchema;
using Brararia.Serdes;
using Sdkperf.Tests.SchemaRegistry;
using Xunit;

namespace Sdkperf.Tests.JsonSchema
{
    /// <summary>
    /// The JSON Schema serializer and deserializer against the registry stand-in, with the schema
    /// read from a schema-location file.
    /// </summary>
    public sealed class JsonSchemaSerdesTests : RegistryTests
    {
        /// <summary>
        /// Only name is required, and it must be a string; additionalProperties is not set, so
        /// extra members such as the "n" array in the first test are allowed.
        /// </summary>
        private readonly TempFile schemaFile = new TempFile(
            "{\"type\":\"object\",\"properties\":{\"name\":{\"type\":\"string\"}},\"required\":[\"name\"]}");

        public override void Dispose()
        {
            base.Dispose();
            schemaFile.Dispose();
        }

        private Dictionary<string, object> Props(bool autoRegister = true, bool validate = true) =>
            Props((JsonSchemaPropertyKeys.SchemaLocation, schemaFile.Path), (JsonSchemaPropertyKeys.AutoRegisterArtifact, autoRegister),
                (JsonSchemaPropertyKeys.ValidateSchema, validate));

        private static async Task<(byte[] Payload, Dictionary<string, object> Headers)> Serialize(Dictionary<string, object> props, JsonNode value)
        {
            using var serializer = new JsonSchemaSerializer<JsonNode>();
            serializer.Configure(props);
            var headers = new Dictionary<string, object>();
            return (await serializer.SerializeAsync("json", value, headers), headers);
        }

        private static async Task<JsonNode> Deserialize(Dictionary<string, object> props, byte[] payload, Dictionary<string, object> headers)
        {
            using var deserializer = new JsonSchemaDeserializer<JsonNode>();
            deserializer.Configure(props);
            return await deserializer.DeserializeAsync("json", payload, headers);
        }

        [Fact]
        public async Task MatchingNodeRoundTripsWithTheSchemaFromTheLocationFile()
        {
            var node = JsonNode.Parse("{\"name\":\"a\",\"n\":[1,2]}");
            var registered = await Serialize(Props(), node);
            // Without auto-register the same file finds the registered schema by its content.
            var found = await Serialize(Props(autoRegister: false), node);

            Assert.Equal(registered.Headers[SerdeHeaders.SchemaId], found.Headers[SerdeHeaders.SchemaId]);
            // The node read back must match the original deeply, including the extra "n" array
            // that the schema does not describe.
            Assert.True(JsonNode.DeepEquals(node, await Deserialize(Props(), found.Payload, found.Headers)));
            // Malformed JSON is a plain serialization failure, not a validation one.
            await Assert.ThrowsAsync<SerializationException>(() => Deserialize(Props(), Encoding.UTF8.GetBytes("{"), found.Headers));
        }

        [Fact]
        public async Task NodeBreakingTheSchemaFailsValidationOnlyWhenItIsOn()
        {
            // A number for name breaks its string type, so with validation on, the serializer
            // throws before writing.
            var bad = JsonNode.Parse("{\"name\":5}");
            var error = await Assert.ThrowsAsync<JsonSchemaValidationException>(() => Serialize(Props(), bad));
            Assert.Contains("StringExpected", error.Message);

            // With validation off, the same node is written and read back unchanged, while reading
            // those bytes with validation on fails, so the deserializer checks against the schema
            // too.
            var written = await Serialize(Props(validate: false), bad);
            Assert.True(JsonNode.DeepEquals(bad, await Deserialize(Props(validate: false), written.Payload, written.Headers)));
            await Assert.ThrowsAsync<JsonSchemaValidationException>(() => Deserialize(Props(), written.Payload, written.Headers));
        }
    }
}

using System;
using System.IO;
using Sdkperf.Tests.SchemaRegistry;
using Xunit;
using static Sdkperf.Tests.Tool.PubSubTests;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Schema-registry serdes runs of the tool as a process, against the registry stand-in
    /// started in this test process on a free loopback port.
    /// </summary>
    public sealed class SerdesTests : RegistryTests
    {
        private static readonly string Schemas = Path.Combine(AppContext.BaseDirectory, "Tool", "Schemas");
        private static readonly string AvroFile = Path.Combine(Schemas, "user.avsc");
        private static readonly string JsonFile = Path.Combine(Schemas, "order.json");

        private static void AssertSerdes(string output, int serializeOk, int serializeFail, int deserializeOk, int deserializeFail, int deserializeValidationFail)
        {
            AssertLine(output, "Total Serialize OK", serializeOk.ToString());
            AssertLine(output, "Total Serialize FAIL", serializeFail.ToString());
            AssertLine(output, "Total Serialize Validation FAIL", "0");
            AssertLine(output, "Total Deserialize OK", deserializeOk.ToString());
            AssertLine(output, "Total Deserialize FAIL", deserializeFail.ToString());
            AssertLine(output, "Total Deserialize Validation FAIL", deserializeValidationFail.ToString());
        }

        [Theory]
        [InlineData("-srsc")]
        [InlineData("-sds")]
        public void AvroAndJsonSchemaObjectsAreRegisteredSentAndDeserialized(string helpers)
        {
            // -srsc: static helpers (one fixed object per schema); -sds (already on with -sru):
            // dynamic ones. The two schemas cycle with the two topics, so each topic's artifact
            // gets one schema; the tool data travels beside the serialized payload.
            string output = Run("-cc=2", "-stl=s/>", "-ptl=s/avro,s/json", "-mn=40", "-mr=1000", helpers,
                "-sru=" + server.RegistryUrl, "-srar", "-srsf=" + AvroFile + "," + JsonFile, "-srsl=" + JsonFile, "-oc", "-pc");

            AssertSerdes(output, 40, 0, 80, 0, 0);
            AssertLine(output, "Total Messages received accross all subscribers", "80");
            AssertLine(output, "Total Missing Msgs", "0");
            AssertLine(output, "Msgs with attachment OK", "80");
        }

        [Fact]
        public void UnreachableRegistryCountsFailuresAndStillSends()
        {
            string output = Run("-stl=u/1", "-ptl=u/1", "-mn=3", "-mr=100", "-sru=http://127.0.0.1:" + ToolProcess.ClosedPort() + "/apis/registry/v3",
                "-srar", "-srra=1", "-srsf=" + AvroFile);

            AssertSerdes(output, 0, 3, 0, 3, 0);
            AssertLine(output, "Total Messages transmitted", "3");
        }

        [Fact]
        public void ReceiversValidateJsonOnlyWhenAsked()
        {
            // Registers a schema the order objects do not match, then publishes order objects as
            // its version 1 without validating them (-srdsv): -srvc receivers count the mismatch.
            using TempFile strict = new TempFile("{\"type\": \"object\", \"properties\": {\"id\": {\"type\": \"string\"}}, \"required\": [\"id\"]}");
            string url = "-sru=" + server.RegistryUrl;
            Run("-ptl=v/1", "-mn=1", url, "-srar", "-srao=strict", "-srsf=" + strict.Path, "-srsl=" + strict.Path);
            string output = Run("-stl=v/1", "-ptl=v/1", "-mn=3", "-mr=100", url, "-srao=strict", "-srvo=1", "-srdsv", "-srvc", "-srsf=" + JsonFile);

            AssertSerdes(output, 3, 0, 0, 0, 3);
        }
    }
}

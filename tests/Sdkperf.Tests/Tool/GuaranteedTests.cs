using System.Text.RegularExpressions;
using Xunit;
using static Sdkperf.Tests.Tool.PubSubTests;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Guaranteed messaging runs of the tool as a process: endpoints, flows, publisher acks and
    /// consumer settlement, publishers and consumers sharing the in-process broker.
    /// </summary>
    public class GuaranteedTests
    {
        [Fact]
        public void ProvisionedQueueGetsMessagesByNameAndThroughAMappedTopicAndIsRemovedAtTheEnd()
        {
            // Every other message goes to the queue by name, the rest to a topic mapped onto it.
            string output = Run("-sql=gq", "-pe", "-stl=gm/>", "-ptl=gm/a,#queue/gq", "-mt=Persistent", "-mn=100", "-mr=2000",
                "-aem=per-msg", "-oc", "-ll=info");

            AssertLine(output, "Total Messages received accross all subscribers", "100");
            AssertLine(output, "Total Missing Msgs", "0");
            AssertLine(output, "Total Duplicate Msgs", "0");
            AssertLine(output, "  Total ACK Events", "100");
            AssertLine(output, "  Total NACK Events", "0");
            AssertLine(output, "  Total ACKED Messages", "100");
            Assert.Contains("CLIENT 000001: deprovisioned gq", output);
        }

        [Theory]
        [InlineData("-dte=gd", "gd")]
        [InlineData("-tte=1", @"#P2P/TTMP/\S+")]
        public void DurableOrTemporaryTopicEndpointWithASelectorGetsOnlyTheMatchingMessages(string endpoint, string name)
        {
            // The partition keys alternate, so half the messages match. -pe provisions the durable
            // endpoint; the temporary one needs none.
            string output = Run(endpoint, "-pe", "-stl=gs/t", "-ptl=gs/t", "-mt=Persistent", "-mn=20", "-mr=2000",
                "-pkl=red,blue", "-sel=JMSXGroupID = 'red'");

            AssertLine(output, "Total Messages received accross all subscribers", "10");
            Assert.Matches(new Regex("^ID: " + name + @" - Msgs: 10\r?$", RegexOptions.Multiline), output);
        }

        [Fact]
        public void SettlementPatternCountsOutcomesRedeliversFailedMessagesAndDiscardsThemAfterMaxRedelivery()
        {
            // With a window of one, a failed message comes back at once: 1 A, 2 F, 2 F (second
            // failure: discarded), 3 R, 4 A, 5 F, 5 F (discarded).
            string output = Run("-sql=gq", "-pe", "-pql=gq", "-mt=Persistent", "-mn=5", "-mr=1000", "-sop=AFFR", "-pemr=1", "-asw=1", "-oc");

            AssertLine(output, "Total Messages received accross all subscribers", "7");
            AssertLine(output, "Total Redelivered Msgs", "2");
            AssertLine(output, "  Messages Received Accepted", "2");
            AssertLine(output, "  Messages Received Rejected", "1");
            AssertLine(output, "  Messages Received Failed  ", "4");
        }

        [Fact]
        public void TemporaryQueuesReceiveWhatTheyTakeAndOversizedMessagesAreNacked()
        {
            // The messages cycle over both queues and the sizes: every third is over the limit.
            string output = Run("-tqe=2", "-mt=Persistent", "-mn=90", "-mr=2000", "-msa=100,100,200", "-pems=150");

            AssertLine(output, "Total Messages received accross all subscribers", "60");
            AssertLine(output, "  Total ACK Events", "60");
            AssertLine(output, "  Total NACK Events", "30");
            Assert.Matches(@"ID: #P2P/QTMP/\S+ - Msgs: 30\r?\n.*ID: #P2P/QTMP/\S+ - Msgs: 30", output);
        }
    }
}

using System.Text.RegularExpressions;
using Xunit;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Direct publish/subscribe runs of the tool as a process: publishers and subscribers share
    /// the in-process broker, so one run both sends and receives.
    /// </summary>
    public class PubSubTests
    {
        internal static string Run(params string[] args)
        {
            (int exitCode, string output) = ToolProcess.Run(args);
            Assert.True(exitCode == 0, output);
            Assert.DoesNotContain("Memory error detected", output);
            return output;
        }

        internal static void AssertLine(string output, string label, string value)
        {
            Assert.Matches(new Regex("^" + Regex.Escape(label) + @"\s*[:=] " + value + @" ?\r?$", RegexOptions.Multiline), output);
        }

        [Fact]
        public void TwoClientsOnTwoTopicsReceiveEveryMessageWithAllChecksPassing()
        {
            // Client 1 subscribes to both topics, client 2 to a wildcard over them; each of the two
            // publishers (one per client) sends 100 messages cycling over the topics and the
            // four object types.
            string output = Run("-cc=2", "-stl=t/a,t/b;t/>", "-ptl=t/a,t/b", "-mn=200", "-mr=2000",
                "-msa=100", "-msx=50", "-l", "-lw=0", "-oc", "-pc", "-udc", "-cmot", "-motl=Binary,Text,Map,Stream", "-cid");

            AssertLine(output, "Total Messages transmitted", "200");
            AssertLine(output, "Total Messages received accross all subscribers", "400");
            AssertLine(output, "Total Msgs Order Checked", "400");
            AssertLine(output, "Total Out of Order Msgs", "0");
            AssertLine(output, "Total Missing Msgs", "0");
            AssertLine(output, "Total Duplicate Msgs", "0");
            AssertLine(output, "Total Messages with ERRORS", "0");
            AssertLine(output, "Msgs with xml payload OK", "400");
            AssertLine(output, "Msgs with attachment OK", "400");
            AssertLine(output, "Msgs with userdata OK", "400");
            AssertLine(output, "Latency Messages received", "400");
            AssertLine(output, "Total Messages OK", "400");
            // Consumer id 1 is t/a on client 1 and t/> on client 2, id 2 is t/b on client 1.
            AssertLine(output, "CID:          1 - Msgs", "300");
            AssertLine(output, "CID:          2 - Msgs", "100");
        }

        [Fact]
        public void MinimumLatencyComesFromTheSubscribersThatMeasuredIt()
        {
            // Client 2's topic gets nothing, so it has no latency samples: the aggregate minimum
            // stays client 1's.
            string output = Run("-cc=2", "-stl=t/a;x/none", "-ptl=t/a", "-mn=20", "-mr=1000", "-l", "-lw=0", "-lat");

            AssertLine(output, "Latency Messages received", "20");
            AssertLine(output, "Minimum latency for subs", "[1-9][0-9]* us");
        }

        [Fact]
        public void XpeAndTopicSubscriptionsOnBehalfOfOneClientSkipItsOwnMessages()
        {
            // Client 1's XPE subscription (matching every XML payload) and client 2's t/a are both
            // added for client 2 (-scn); with -nl it gets none of its own messages, so it receives
            // client 1's 10, once each. Each publisher sends its 10 in vectors of 3 (the last of one).
            string output = Run("-cc=2", "-cnp=x", "-xpe=/x;", "-stl=t/a", "-scn=x000002", "-nl", "-ptl=t/a,t/b",
                "-mn=20", "-mr=1000", "-msx=20", "-sm=3");

            AssertLine(output, "Total Messages transmitted", "20");
            AssertLine(output, "Total Messages received accross all subscribers", "10");
        }

        [Fact]
        public void StructuredDataInteropMessagesValidate()
        {
            string output = Run("-cc=2", "-stl=s/1", "-ptl=s/1", "-mn=30", "-mr=1000", "-sdm");

            AssertLine(output, "Total Messages received accross all subscribers", "60");
            AssertLine(output, "Msgs with stuctured data OK", "60");
            AssertLine(output, "Msgs with stuctured data ERRORS", "0");
        }

        [Fact]
        public void MessageDumpShowsThePayloadFileAsPublished()
        {
            using TempFile payload = new TempFile("<order id=\"7\"><item>widget</item></order>");
            string output = Run("-stl=o/>", "-ptl=o/new", "-mn=2", "-mr=100", "-xmf=" + payload.Path, "-md");

            Assert.Equal(2, Regex.Matches(output, "Start Message").Count);
            Assert.Equal(2, Regex.Matches(output, "Destination: +Topic 'o/new'").Count);
            Assert.Equal(2, Regex.Matches(output, "XML Content:\r?\n<order id=\"7\"><item>widget</item></order>\r?\n").Count);
        }
    }
}

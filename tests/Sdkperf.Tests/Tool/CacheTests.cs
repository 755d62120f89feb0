using System.Collections.Generic;
using System.Text.RegularExpressions;
using BrarariaSystems.Solclient.Messaging;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using Xunit;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Cache requests through the tool as a process, and the PerfClientCollection calls that no
    /// option reaches, made directly on a collection.
    /// </summary>
    public class CacheTests
    {
        private static void AssertLine(string output, string label, string value)
        {
            Assert.Matches(new Regex("^" + Regex.Escape(label) + @"\s*= " + value + @" ?\r?$", RegexOptions.Multiline), output);
        }

        [Fact]
        public void RequestsAtARateFindThePublishedMessagesAndTheRequestOnSubscribeFindsNone()
        {
            // The subscription's cache request comes before anything is published, so it finds no
            // data; the requests at the rate follow each topic's publish by one interval. The
            // session connects under an API name and is renamed (-ccn).
            (int exitCode, string output) = ToolProcess.Run("-cn=c1", "-stl=c/a", "-crs", "-ptl=c/a,c/b", "-mn=4", "-cnr=4", "-mr=10",
                "-cnp=cc", "-ccn", "-vb");

            Assert.True(exitCode == 0, output);
            AssertLine(output, "Num Requests Sent", "5");
            AssertLine(output, "Num Responses Recv", "5");
            AssertLine(output, "Num Requests Completed OK", "4");
            AssertLine(output, "Num Requests Incomp no data", "1");
            AssertLine(output, "Num Cached Data Msgs Recv", "4");
            // The two messages on c/a reach the subscription made with the cache request.
            AssertLine(output, "Num Live Data Msgs Recv", "2");
            AssertLine(output, "Total Messages received accross all subscribers", "6");
            Assert.Contains("CLIENT cc000001: session cc000001,", output);
        }

        [Fact]
        public void CollectionServesRequestReplyNamesDetailsStatsAndDataStops()
        {
            ContextFactory.Instance.Init(new ContextFactoryProperties());
            try
            {
                ClientProperties props = new ClientProperties { NumClients = 2, ClientNamePrefix = "lib", WantPerMessageDetails = true };
                using PerfClientCollection clients = new PerfClientCollection(props, new StatsProperties());
                clients.Connect();
                clients.SubscriptionUpdate(new List<string> { "lib/echo" }, true, null, SubscriptionType.Topic, 1);

                // Client 2 answers client 1's requests with their text.
                Assert.Equal("ping", clients.RequestReply("lib/echo", "ping", 0));
                LastMessageDetails request = clients.GetLastMessageDetails(1);
                Assert.Equal("lib/echo", request.Destination.ToString());
                Assert.NotNull(request.ReplyToDestination);
                clients.SetClientName("renamed", 0);
                Assert.Equal(new List<string> { "renamed", "lib000002" }, clients.GetClientName(PerfClientCollection.ALL_CLIENTS_INDEX));

                // Stopped clients drop what arrives; Connect returns once the Up events came, after
                // the dropped message. The reconnect adds client 2's subscription again, and the
                // renamed client 1 still gets its reply.
                clients.ResetStats();
                clients.StopData();
                clients.PublishMsg(new PublishProperties { TopicsList = new[] { "lib/echo" } }, new StatsProperties(), 0);
                clients.Disconnect();
                clients.Connect();
                clients.StartData();
                Assert.Equal("pong", clients.RequestReply("lib/echo", "pong", 0));
                // Replies to the renamed client go to its new inbox.
                Assert.NotEqual(request.ReplyToDestination, clients.GetLastMessagesDetails(1, 1)[0].ReplyToDestination);
                Assert.Equal(1, clients.GetRxStats().GetStat(PerfStats.StatType.NumMsgsRecv));
            }
            finally
            {
                ContextFactory.Instance.Cleanup();
            }
        }
    }
}

using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using BrarariaSystems.Solclient.Messaging;
using BrarariaSystems.Solclient.Messaging.Cache;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using Xunit;
using static Sdkperf.Tests.Tool.PubSubTests;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Cache requests through the tool as a process, and the PerfClientCollection calls that no
    /// option reaches, made directly on a collection.
    /// </summary>
    public class CacheTests
    {
        [Fact]
        public void RequestsAtARateAndTheRequestOnSubscribeAreAllAnswered()
        {
            // The subscription's cache request comes before anything is published, so it finds no
            // data. Each request at the rate runs beside the publisher, on another thread: it gets
            // the topic's last message, or none when it overtakes the first publish. The session
            // connects under an API name and is renamed (-ccn).
            string output = Run("-cn=c1", "-stl=c/a", "-crs", "-ptl=c/a", "-mn=4", "-cnr=4", "-mr=10", "-cnp=cc", "-ccn", "-vb");

            AssertLine(output, "Num Requests Sent", "5");
            AssertLine(output, "Num Responses Recv", "5");
            int ok = int.Parse(Regex.Match(output, @"^Num Requests Completed OK\s*= (\d)", RegexOptions.Multiline).Groups[1].Value);
            Assert.InRange(ok, 0, 4);
            AssertLine(output, "Num Requests Incomp no data", (5 - ok).ToString());
            // One message per topic is cached.
            AssertLine(output, "Num Cached Data Msgs Recv", ok.ToString());
            AssertLine(output, "Num Live Data Msgs Recv", "4");
            AssertLine(output, "Total Messages received accross all subscribers", (4 + ok).ToString());
            Assert.Contains("CLIENT cc000001: session cc000001,", output);
        }

        [Fact]
        public void CollectionServesRequestReplyNamesDetailsStatsDataStopsFlowsAndCache()
        {
            ContextFactory.Instance.Init(new ContextFactoryProperties());
            try
            {
                ClientProperties props = new ClientProperties { NumClients = 2, ClientNamePrefix = "lib", WantPerMessageDetails = true, CacheName = "lib" };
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

                // A persistent message to a temporary queue whose flow asked for active-flow
                // events: its ack comes on client 1's dispatcher after the flow's events.
                string queue = clients.TempEndpointUpdate(false, 1, null, null, -1, -1, null, -1, false, true, null, -1, "", -1, -1, false, null, null, null, null, 0)[0];
                clients.PublishMsg(new PublishProperties { QueuesList = new[] { queue }, MsgType = MessageDeliveryMode.Persistent }, new StatsProperties(), 0);
                Assert.True(SpinWait.SpinUntil(() => clients.getLastAckedMsgId(0)[0] == "1", 10000));
                FlowStatus flow = clients.GetFlowStatus(queue, EndpointType.Queue, 0);
                Assert.True(flow.IsUp);
                Assert.Equal(ActiveFlowIndicationType.ACTIVE, flow.AfiState);

                // Forgotten subscriptions are not added again: after the reconnect client 2 gets
                // lib/new, subscribed anew, but not lib/echo published before it.
                clients.ClearSubscriptionMemory();
                clients.Disconnect();
                clients.Connect();
                clients.SubscriptionUpdate(new List<string> { "lib/new" }, true, null, SubscriptionType.Topic, 1);
                clients.ResetStats();
                clients.PublishMsg(new PublishProperties { TopicsList = new[] { "lib/echo" } }, new StatsProperties(), 0);
                clients.PublishMsg(new PublishProperties { TopicsList = new[] { "lib/new" } }, new StatsProperties(), 0);
                Assert.Equal("lib/new", clients.GetLastMessagesDetails(1, 1)[0].Destination.ToString());
                Assert.Equal(1, clients.GetRxStats(1).GetStat(PerfStats.StatType.NumMsgsRecv));

                // The cache answers a waiting request with lib/new's message; one cancelled at
                // once ends either way (the cache answers at once too), counted once.
                List<string> topics = new List<string> { "lib/new" };
                clients.CacheRequest(topics, false, CacheLiveDataAction.FlowThru, true, -1, -1, 0);
                clients.CacheRequest(topics, false, CacheLiveDataAction.FlowThru, false, -1, -1, 0);
                clients.CancelCacheRequests(0);
                Assert.True(SpinWait.SpinUntil(() => clients.GetRxStats(0).GetStat(PerfStats.StatType.NumCacheRespRecv) == 2, 10000));
                PerfStats cache = clients.GetRxStats(0);
                Assert.InRange(cache.GetStat(PerfStats.StatType.NumCacheReqOk), 1, 2);
                Assert.Equal(2, cache.GetStat(PerfStats.StatType.NumCacheReqOk) + cache.GetStat(PerfStats.StatType.NumCacheReqIncompCancelled));
            }
            finally
            {
                ContextFactory.Instance.Cleanup();
            }
        }
    }
}

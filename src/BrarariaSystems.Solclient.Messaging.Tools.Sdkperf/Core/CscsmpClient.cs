using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Avro.Generic;
using Brararia.SchemaRegistry.Serdes.Avro;
using Brararia.SchemaRegistry.Serdes.JsonSchema;
using Brararia.Serdes;
using BrarariaSystems.Solclient.Messaging.Cache;
using BrarariaSystems.Solclient.Messaging.Common;
using BrarariaSystems.Solclient.Messaging.SDT;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using BrarariaSystems.Solclient.Messaging.Trace.Propagation;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes;
using static BrarariaSystems.Solclient.Messaging.EndpointProperties;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    /// <summary>
    /// One client of the tool: a session created from the client's context, with the settings of
    /// ClientProperties, and the receive statistics of that client.
    /// </summary>
    public class CscsmpClient : IDisposable
    {
        /// <summary>
        /// Connection state of a client, as its session events report it.
        /// </summary>
        public enum ClientStateType
        {
            Down,
            Connecting,
            Connected,
            Reconnecting
        }

        /// <summary>
        /// GetSdkStat indexes the session's receive counters below this offset and its transmit
        /// counters from it on.
        /// </summary>
        public static readonly int TX_STAT_OFFSET = Enum.GetValues<SessionRxStat>().Max(stat => (int)stat) + 1;

        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// User property naming the object type a message was published as, for the receivers'
        /// object type check; one character, like the ToolData property names.
        /// </summary>
        private const string PROP_OBJECT_TYPE = "o";
        /// <summary>
        /// User property carrying a message's partition key (the JMS group id queues partition by).
        /// </summary>
        private const string PROP_PARTITION_KEY = "JMSXGroupID";
        /// <summary>
        /// Map field, or the first stream entry, holding the payload of map and stream messages.
        /// </summary>
        private const string PAYLOAD_FIELD = "payload";
        /// <summary>
        /// How long RequestReply waits for the reply, and the last-message calls for the details.
        /// </summary>
        private const int WAIT_TIMEOUT_MS = 10000;
        /// <summary>
        /// The source of the publish and receive spans; TraceUtils.InitTracing listens to it by this
        /// name.
        /// </summary>
        private static readonly ActivitySource activitySource = new ActivitySource("sdkperf_cs");

        private readonly object m_lock = new object();
        private readonly ISession m_session;
        private volatile ClientStateType m_state = ClientStateType.Down;
        private readonly int m_clientId;
        private readonly StatsProperties m_rxStatsProps;
        /// <summary>
        /// Guards RxStats and the receive scratch state: flows, browsers and cache replies may
        /// reach the receive path from other threads than the session's dispatcher.
        /// </summary>
        private readonly object m_rxLock = new object();
        private readonly ToolData m_rxToolData = new ToolData();
        private readonly Queue<LastMessageDetails> m_lastMessages = new Queue<LastMessageDetails>();
        private readonly ConcurrentDictionary<int, Producer> m_producers = new ConcurrentDictionary<int, Producer>();
        private StatsProperties m_txStatsProps = new StatsProperties();
        private PublishProperties m_publishProps = new PublishProperties();
        private volatile bool m_asyncExceptionOccured;
        private volatile bool m_dataStopped;
        private volatile bool m_replicationReconnecting;
        private long m_lastAckedMsgId;
        /// <summary>
        /// The client's consumer flows, temporary endpoints' included; lock on the list.
        /// </summary>
        private readonly List<FlowEntry> m_flows = new List<FlowEntry>();
        private readonly ConcurrentDictionary<string, TransactedSessionEntry> m_transactedSessions = new ConcurrentDictionary<string, TransactedSessionEntry>();
        private int m_numTransactedSessionsOpened;
        private volatile SDKErrorInfo m_lastErrorResponse;
        private readonly object m_serdesLock = new object();
        private ISerializer<GenericRecord> m_avroSerializer;
        private ISerializer<JsonNode> m_jsonSerializer;
        private IDeserializer<GenericRecord> m_avroDeserializer;
        private IDeserializer<JsonNode> m_jsonDeserializer;
        /// <summary>
        /// Null without a cache name. Made with the session, because the cache keeps only what is
        /// published after its first cache session exists.
        /// </summary>
        private readonly ICacheSession m_cacheSession;
        private long m_cacheRequestId;
        /// <summary>
        /// The client's own subscriptions, added again when it connects after a disconnect.
        /// </summary>
        private readonly HashSet<(string Subscription, SubscriptionType Type)> m_subscriptionMemory = new HashSet<(string, SubscriptionType)>();

        /// <summary>
        /// One publisher of the client: its settings and the messages it rebuilds for every send.
        /// </summary>
        private sealed class Producer
        {
            public PublishProperties Props = new PublishProperties();
            public string TransactedSessionName = "";
            public int StreamId;
            public readonly List<IMessage> Msgs = new List<IMessage>();
        }

        /// <summary>
        /// Creates the client's session from the context; it connects on Connect.
        /// </summary>
        /// <param name="clientId">1-based client number, used in the generated names.</param>
        public CscsmpClient(int clientId, ClientProperties clientProps, PerfStats rxStats, StatsProperties rxStatsProps, IContext context)
        {
            ClientProps = clientProps;
            RxStats = rxStats;
            IdStr = clientProps.GenerateClientIdStr(clientId);
            m_clientId = clientId;
            m_rxStatsProps = rxStatsProps;
            m_session = context.CreateSession(CreateSessionProperties(), OnMessage, OnSessionEvent);
            if (clientProps.WantTraceContextProp)
            {
                // Once per process: later clients find it set up.
                TraceUtils.InitTracing(clientProps.TraceExporterConnectionString, clientProps.TraceExporterBatchSize,
                    clientProps.TraceExporterQueueSize, clientProps.TraceExporterScheduleDelay);
            }
            if (clientProps.CacheName != "")
            {
                m_cacheSession = m_session.CreateCacheSession(CreateCacheSessionProperties(), OnCacheRequestDone);
            }
            if (rxStatsProps.WantSdmCheck)
            {
                // The reference messages are shared by every client and freed by the last Dispose.
                InteropTest.initTests();
            }
        }

        /// <summary>
        /// The client's id string, as in its log lines and statistics.
        /// </summary>
        public string IdStr { get; }

        /// <summary>
        /// The settings the client was created with.
        /// </summary>
        public ClientProperties ClientProps { get; }

        /// <summary>
        /// The client's receive statistics.
        /// </summary>
        public PerfStats RxStats { get; }

        /// <summary>
        /// The connection state.
        /// </summary>
        public ClientStateType ClientState
        {
            get { return m_state; }
        }

        /// <summary>
        /// True while the session is up.
        /// </summary>
        public bool IsConnected
        {
            get { return m_state == ClientStateType.Connected; }
        }

        private SessionProperties CreateSessionProperties()
        {
            ClientProperties p = ClientProps;
            SessionProperties props = new SessionProperties
            {
                Host = p.Host,
                VPNName = p.Vpn,
                Password = p.Password,
                ClientDescription = p.Description,
                ReconnectRetries = p.ReconnectRetries,
                ReconnectRetriesWaitInMsecs = p.ReconnectWaitTimeInMsecs,
                SslValidateCertificate = p.SslValidateCertificate,
                SslValidateCertificateDate = p.SslValidateCertificateDate,
                SslValidateCertificateHostname = p.SslValidateCertificateHostname,
                SslExcludedProtocols = p.SslExcludedProtocols,
                SslCipherSuites = p.SslCipherSuites,
                SslTrustStoreDir = p.SslTrustStoreDir,
                SslTrustedCommonNameList = p.SslTrustedCommonNameList,
                SslClientCertificateFile = p.SslClientCertificateFile,
                SslClientPrivateKeyFile = p.SslClientPrivateKeyFile,
                SslClientPrivateKeyFilePassword = p.SslClientPrivateKeyFilePassword,
                SslConnectionDowngradeTo = p.SslConnectionDowngradeTo,
                OAuth2AccessToken = p.OauthAccessToken,
                OAuth2IssuerIdentifier = p.OauthIssuerId,
                OidcIdToken = p.OauthIdToken,
                NoLocal = p.WantNoLocal,
                // The interop messages expect the API to stamp the send time they leave unset.
                GenerateSendTimestamps = m_rxStatsProps.WantSdmCheck,
            };
            // As DisplayUtils.ClientNameDetails reports them: without a username, certificate and
            // Kerberos logins take the router's; without a prefix the API names the session.
            bool routerUsername = p.Username == "" && (p.AuthenticationScheme == "client-certificate" || p.AuthenticationScheme == "kerberos");
            props.UserName = routerUsername ? null : p.GenerateClientUsername(m_clientId);
            props.ClientName = (p.ClientNamePrefix == "" || p.WantChangeClientName) ? null : p.GenerateClientName(m_clientId);
            props.KeepAliveIntervalInMsecs = OrApiDefault(p.KeepAliveIntervalInMsecs, props.KeepAliveIntervalInMsecs);
            props.KeepAliveIntervalsLimit = OrApiDefault(p.KeepAliveIntervalsLimit, props.KeepAliveIntervalsLimit);
            props.CompressionLevel = OrApiDefault(p.CompressionLevel, props.CompressionLevel);
            props.PayloadCompressionLevel = OrApiDefault(p.PayloadCompressionLevel, props.PayloadCompressionLevel);
            if (p.SslLoadStoreObject && p.SslTrustStoreDir != "")
            {
                props.SslTrustStore = CertificateUtils.LoadCertificatesFromDirectory(p.SslTrustStoreDir, IdStr, "Messaging Trust Store");
            }
            switch (p.AuthenticationScheme.ToLowerInvariant())
            {
                case "":
                case "basic":
                    props.AuthenticationScheme = AuthenticationScheme.Basic;
                    break;
                case "client-certificate":
                    props.AuthenticationScheme = AuthenticationScheme.ClientCertificate;
                    break;
                case "kerberos":
                    props.AuthenticationScheme = AuthenticationScheme.GssKrb;
                    break;
                case "oauth2":
                    props.AuthenticationScheme = AuthenticationScheme.OAuth2;
                    break;
                default:
                    throw new ArgumentException("Unknown authentication scheme: " + p.AuthenticationScheme);
            }
            return props;
        }

        /// <summary>
        /// The tool's setting, or the API's default where the setting is -1 (not given).
        /// </summary>
        private static int OrApiDefault(int setting, int apiDefault)
        {
            return (setting != -1) ? setting : apiDefault;
        }

        /// <summary>
        /// Starts connecting unless the session is already up or on its way up; the session's Up
        /// event then marks the client connected.
        /// </summary>
        public void Connect()
        {
            lock (m_lock)
            {
                if (m_state != ClientStateType.Down)
                {
                    return;
                }
                m_state = ClientStateType.Connecting;
            }
            try
            {
                m_session.Connect();
            }
            catch (Exception)
            {
                m_state = ClientStateType.Down;
                throw;
            }
            // -ccn: the API named the session, which takes its generated name once up.
            if (ClientProps.WantChangeClientName && ClientProps.ClientNamePrefix != "")
            {
                SetClientName(ClientProps.GenerateClientName(m_clientId));
            }
            if (ClientProps.WantReapplySubscriptions)
            {
                lock (m_subscriptionMemory)
                {
                    foreach ((string subscription, SubscriptionType type) in m_subscriptionMemory.ToList())
                    {
                        SubscriptionUpdate(new List<string> { subscription }, true, null, type);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the broker. The client is down at once, so that a Connect right after it
        /// connects again even before the session's Down event comes.
        /// </summary>
        public void Disconnect()
        {
            m_session.Disconnect();
            m_state = ClientStateType.Down;
        }

        /// <summary>
        /// Releases the session; a disposed session raises no more events, so the client is down.
        /// </summary>
        public void Dispose()
        {
            m_cacheSession?.Dispose();
            m_session.Dispose();
            m_state = ClientStateType.Down;
            foreach (Producer producer in m_producers.Values)
            {
                producer.Msgs.ForEach(msg => msg.Dispose());
            }
            if (m_rxStatsProps.WantSdmCheck)
            {
                InteropTest.cleanupTests();
            }
            foreach (object serde in new object[] { m_avroSerializer, m_jsonSerializer, m_avroDeserializer, m_jsonDeserializer })
            {
                (serde as IDisposable)?.Dispose();
            }
        }

        private void OnSessionEvent(object sender, SessionEventArgs args)
        {
            switch (args.Event)
            {
                case SessionEvent.Up:
                case SessionEvent.Reconnected:
                    if (args.Event == SessionEvent.Reconnected && ClientProps.WantReplicationReconnect)
                    {
                        // Set before the state, which publishers wait for: after a failover the
                        // messages not yet acknowledged are published again.
                        m_replicationReconnecting = true;
                    }
                    m_state = ClientStateType.Connected;
                    break;
                case SessionEvent.Reconnecting:
                    m_state = ClientStateType.Reconnecting;
                    break;
                case SessionEvent.Down:
                    m_state = ClientStateType.Down;
                    break;
                case SessionEvent.Acknowledgement:
                    CountAck(args.CorrelationKey);
                    break;
                case SessionEvent.RejectedMessageError:
                    // A rejection is an asynchronous publish error, which stops publishers under -eel.
                    m_asyncExceptionOccured = true;
                    lock (m_rxLock)
                    {
                        RxStats.IncStat(PerfStats.StatType.NumNackEvents);
                    }
                    break;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug("CLIENT {0}: session event {1} ({2} {3})", IdStr, args.Event, args.ResponseCode, args.Info);
            }
        }

        /// <summary>
        /// Counts an ack event; the correlation key, when the message carried tool data, is the
        /// publisher's id of the acknowledged message.
        /// </summary>
        private void CountAck(object correlationKey)
        {
            lock (m_rxLock)
            {
                RxStats.IncStat(PerfStats.StatType.NumAckEvents);
                if (correlationKey is long msgId)
                {
                    RxStats.IncStat(PerfStats.StatType.NumPubMsgsAcked);
                    m_lastAckedMsgId = Math.Max(m_lastAckedMsgId, msgId);
                }
            }
        }

        private void OnMessage(object sender, MessageEventArgs args)
        {
            using (IMessage message = args.Message)
            {
                // Direct messages cannot be paused at the broker, so StopData drops them here.
                if (!m_dataStopped)
                {
                    ProcessReceivedMessage(message, null);
                    // A client answers the requests it receives; cached copies are old requests,
                    // and the interop messages' reply-to is header test data.
                    if (message.ReplyTo != null && message.CacheStatus == MessageCacheStatus.Live && !m_rxStatsProps.WantSdmCheck)
                    {
                        AnswerRequest(message);
                    }
                }
            }
        }

        /// <summary>
        /// The one receive path: every message the client receives (direct, from a flow, a browser
        /// or a cache reply) is counted and checked here. The flow is null for direct messages. The
        /// caller keeps the message: it acknowledges and disposes it afterwards.
        /// </summary>
        private void ProcessReceivedMessage(IMessage message, IFlow flow)
        {
            DateTime timeRecvd = DateTime.UtcNow;
            long rxTicks = HighResolutionCounter.GetTickCount();
            lock (m_rxLock)
            {
                RxStats.IncStatWithTime(PerfStats.StatType.NumMsgsRecv, timeRecvd);
                ExtractTrace(message);
                ReceiveSerdes(message);
                if (message.Redelivered)
                {
                    RxStats.IncStat(PerfStats.StatType.NumMsgsRedelivered);
                }
                if (ClientProps.WantDIStats && message.DiscardIndication)
                {
                    RxStats.IncStat(PerfStats.StatType.NumMsgsDiSet);
                }
                if (message.CacheStatus == MessageCacheStatus.Live)
                {
                    RxStats.IncStat(PerfStats.StatType.NumLiveMsgsRecv);
                }
                else
                {
                    // Suspect messages are cached data too.
                    RxStats.IncStat(PerfStats.StatType.NumCacheMsgsRecv);
                    if (message.CacheStatus == MessageCacheStatus.Suspect)
                    {
                        RxStats.IncStat(PerfStats.StatType.NumCacheSuspectRecv);
                    }
                }
                if (flow != null)
                {
                    // A session's guaranteed messages are demultiplexed to their flows.
                    RxStats.IncDemuxStats(flow.Endpoint.Name);
                    if (m_rxStatsProps.WantOrderCheck)
                    {
                        CheckReplicationGroupMessageId(flow.Endpoint.Name, message);
                    }
                }
                if (m_rxStatsProps.WantCIDStats)
                {
                    RxStats.IncCidStats(message.ConsumerIdList);
                }
                if (m_rxStatsProps.WantFullMsgCheck)
                {
                    CountContent(message);
                }
                if (ClientProps.WantMessageObjTypeCheck)
                {
                    string expected = message.UserPropertyMap?.GetField(PROP_OBJECT_TYPE)?.Value as string;
                    RxStats.IncStat((ObjectTypeOf(message).ToString() == expected) ? PerfStats.StatType.numMsgsReceivedObjectTypeOk : PerfStats.StatType.numMsgsReceivedObjectTypeFail);
                }
                int payloadStart = 0;
                ToolData toolData = (m_rxStatsProps.WantToolData || ClientProps.WantMsgDump) ? DecodeToolData(message, out payloadStart) : null;
                if (toolData != null)
                {
                    CheckToolData(message, toolData, timeRecvd, rxTicks);
                }
                CheckIntegrity(message, toolData, payloadStart);
                if (ClientProps.WantPerMessageDetails)
                {
                    KeepMessageDetails(message);
                }
                if (ClientProps.WantMsgDump)
                {
                    DumpMessage(message, toolData);
                }
            }
            if (ClientProps.SlowSubDelayInMsec > 0)
            {
                Thread.Sleep(ClientProps.SlowSubDelayInMsec);
            }
        }

        private void CountContent(IMessage message)
        {
            if (message.XmlContent?.Length > 0)
            {
                RxStats.IncStat(PerfStats.StatType.NumMsgsXmlPayload);
            }
            // Structured payloads share the attachment slot.
            if (message.BinaryAttachment?.Length > 0 || ObjectTypeOf(message) != MessageObjectType.Binary)
            {
                RxStats.IncStat(PerfStats.StatType.NumMsgsBinAttach);
            }
            if (message.UserData?.Length > 0)
            {
                RxStats.IncStat(PerfStats.StatType.NumMsgsUd);
            }
            if (message.ConsumerIdList.Count > 0)
            {
                RxStats.IncStat(PerfStats.StatType.NumMsgsCid);
            }
            if (message.Destination is ITopic)
            {
                RxStats.IncStat(PerfStats.StatType.NumMsgsTopic);
            }
        }

        /// <summary>
        /// The message's tool data, from its user properties or the front of its attachment; null
        /// when it carries none. payloadStart is where the attachment's own bytes begin.
        /// </summary>
        private ToolData DecodeToolData(IMessage message, out int payloadStart)
        {
            ToolData toolData = m_rxToolData;
            payloadStart = 0;
            IMapContainer props = message.UserPropertyMap;
            if (props?.GetField(ToolData.PROP_MESSAGE_ID) != null)
            {
                toolData.Clear();
                toolData.MsgId = Convert.ToInt64(props.GetField(ToolData.PROP_MESSAGE_ID).Value);
                toolData.StreamId = Convert.ToInt32(props.GetField(ToolData.PROP_STREAM_ID)?.Value ?? -1);
                toolData.CrcXmlPayload = Convert.ToInt32(props.GetField(ToolData.PROP_CRC_XML_PAYLOAD)?.Value ?? 0);
                toolData.CrcBinAttach = Convert.ToInt32(props.GetField(ToolData.PROP_CRC_BIN_ATTACH)?.Value ?? 0);
                toolData.Republished = props.GetField(ToolData.PROP_REPUBLISHED) != null;
                if (props.GetField(ToolData.PROP_LATENCY) != null)
                {
                    toolData.Latency = Convert.ToInt64(props.GetField(ToolData.PROP_LATENCY).Value);
                }
                return toolData;
            }
            byte[] attachment = message.BinaryAttachment;
            if (attachment == null)
            {
                return null;
            }
            try
            {
                toolData.Decode(attachment);
            }
            catch (IndexOutOfRangeException ex)
            {
                logger.Warn("CLIENT {0}: {1}", IdStr, ex.Message);
                return null;
            }
            payloadStart = toolData.DecodedSize;
            return toolData.HasData() ? toolData : null;
        }

        private void CheckToolData(IMessage message, ToolData toolData, DateTime timeRecvd, long rxTicks)
        {
            if (m_rxStatsProps.WantLatency && toolData.HasLatency())
            {
                RxStats.IncLatency(timeRecvd, rxTicks - toolData.Latency);
            }
            if (!toolData.HasMsgId())
            {
                return;
            }
            int streamId = toolData.HasStreamId() ? toolData.StreamId : PerfStats.DEFAULT_STREAM_ID;
            if (m_rxStatsProps.WantOrderCheck)
            {
                RxStats.CheckOrder(streamId, toolData.MsgId, message.Redelivered, toolData.Republished);
                RxStats.IncStat(PerfStats.StatType.NumMsgsOrderChecked);
            }
            if (m_rxStatsProps.WantOrderMemory)
            {
                RxStats.UpdateOrderMemory(toolData.MsgId, streamId);
            }
        }

        /// <summary>
        /// An endpoint hands out its messages in spool order, so within one spool (the id up to its
        /// last '-') the replication-group ids of a flow's messages rise: a lower or equal one is a
        /// duplicate, and one from a spool not seen before is a spool change. Redeliveries repeat
        /// their ids by design.
        /// </summary>
        private void CheckReplicationGroupMessageId(string endpointName, IMessage message)
        {
            string id = message.ReplicationGroupMessageId;
            if (id == null || message.Redelivered)
            {
                return;
            }
            int split = id.LastIndexOf('-') + 1;
            long Sequence(string rmid) => long.Parse(rmid.AsSpan(split), NumberStyles.HexNumber);
            List<string> seen = RxStats.GetReplicationGroupMessageOOODetectionList(endpointName);
            int index = seen?.FindIndex(known => string.CompareOrdinal(known, 0, id, 0, split) == 0) ?? -1;
            bool duplicate = index >= 0 && Sequence(id) <= Sequence(seen[index]);
            RxStats.UpdateReplicationGroupMessageOOODetection(endpointName, id, Math.Max(index, 0), duplicate, seen != null && index < 0);
        }

        /// <summary>
        /// Payload CRCs from the tool data, the user data CRC and the structured-data interop check;
        /// a message counts as OK when every check made on it passed.
        /// </summary>
        private void CheckIntegrity(IMessage message, ToolData toolData, int payloadStart)
        {
            int checks = 0;
            int failures = 0;
            void Count(bool ok, PerfStats.StatType okStat, PerfStats.StatType failStat)
            {
                checks++;
                failures += ok ? 0 : 1;
                RxStats.IncStat(ok ? okStat : failStat);
            }
            if (m_rxStatsProps.WantPayloadCheck && toolData != null)
            {
                if (toolData.HasCrcXmlPayload())
                {
                    Count(Crc(message.XmlContent, 0) == toolData.CrcXmlPayload, PerfStats.StatType.NumMsgsCrcXmlPayloadOk, PerfStats.StatType.NumMsgsCrcXmlPayloadFail);
                }
                if (toolData.HasCrcBinAttach())
                {
                    Count(Crc(PayloadBytes(message), payloadStart) == toolData.CrcBinAttach, PerfStats.StatType.NumMsgsCrcBinAttachOk, PerfStats.StatType.NumMsgsCrcBinAttachFail);
                }
            }
            // The interop messages carry their test number as user data.
            if (m_rxStatsProps.WantUDCheck && !m_rxStatsProps.WantSdmCheck && message.UserData != null)
            {
                Count(message.UserData.AsSpan().SequenceEqual(UserDataCrc(message.XmlContent, PayloadBytes(message))), PerfStats.StatType.NumMsgsCrcUdOk, PerfStats.StatType.NumMsgsCrcUdFail);
            }
            if (m_rxStatsProps.WantSdmCheck)
            {
                Count(ValidateInteropMessage(message), PerfStats.StatType.NumMsgsCrcSdmOk, PerfStats.StatType.NumMsgsCrcSdmFail);
            }
            if (checks > 0)
            {
                RxStats.IncStat((failures == 0) ? PerfStats.StatType.NumMsgsCrcOk : PerfStats.StatType.NumMsgsCrcFail);
            }
        }

        private bool ValidateInteropMessage(IMessage message)
        {
            try
            {
                InteropTest.validateRecvMsg(message);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("CLIENT {0}: structured data check failed: {1}", IdStr, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps the details of the last LastMessageQueueDepth messages (at least the last one);
        /// values the message does not carry stay null.
        /// </summary>
        private void KeepMessageDetails(IMessage message)
        {
            byte[] payload = PayloadBytes(message);
            ITraceContext creation = message.GetCreationContext();
            ITraceContext transport = message.GetTransportContext();
            string Hex(byte[] id) => (id == null) ? null : TraceUtils.ConvertByteArrayToHexString(id);
            LastMessageDetails details = new LastMessageDetails
            {
                Destination = message.Destination,
                ReplyToDestination = message.ReplyTo,
                HttpContentType = message.HttpContentType,
                HttpContentEncoding = message.HttpContentEncoding,
                CorrelationId = message.CorrelationId,
                CustomPropertyList = UserPropertyList(message.UserPropertyMap),
                Expiration = (message.Expiration != 0) ? message.Expiration : null,
                Priority = (message.Priority >= 0) ? message.Priority : null,
                AppMessageId = message.ApplicationMessageId,
                AppMessageType = message.ApplicationMessageType,
                SenderTimestamp = (message.SenderTimestamp >= 0) ? message.SenderTimestamp : null,
                Cos = message.Cos.ToString(),
                DeliveryMode = message.DeliveryMode.ToString(),
                DeliveryCount = (message.DeliveryCount > 0) ? message.DeliveryCount : null,
                Redelivered = message.Redelivered,
                ReplicationGroupMsgId = message.ReplicationGroupMessageId,
                MessageId = (message.ADMessageId != 0) ? message.ADMessageId.ToString() : null,
                Payload = payload,
                BinaryPayloadSize = payload?.Length,
                AckImmediately = message.AckImmediately,
                DmqEligible = message.DMQEligible,
                CreationContextTraceId = Hex(creation?.TraceId),
                CreationContextSpanId = Hex(creation?.SpanId),
                CreationContextSampled = creation?.Sampled,
                CreationContextTraceState = creation?.TraceState,
                TransportContextTraceId = Hex(transport?.TraceId),
                TransportContextSpanId = Hex(transport?.SpanId),
                TransportContextSampled = transport?.Sampled,
                TransportContextTraceState = transport?.TraceState,
                Baggage = message.GetBaggage().Baggage,
            };
            lock (m_lastMessages)
            {
                m_lastMessages.Enqueue(details);
                while (m_lastMessages.Count > Math.Max(1, ClientProps.LastMessageQueueDepth))
                {
                    m_lastMessages.Dequeue();
                }
                Monitor.PulseAll(m_lastMessages);
            }
        }

        /// <summary>
        /// The entries of a user property map; none without one (null).
        /// </summary>
        private static IEnumerable<KeyValuePair<string, ISDTField>> Entries(IMapContainer props)
        {
            while (props != null && props.HasNext())
            {
                yield return props.GetNext();
            }
        }

        private static string UserPropertyList(IMapContainer props)
        {
            return (props == null) ? null : string.Join(",", Entries(props).Select(entry => entry.Key + "=" + entry.Value.Value));
        }

        private void DumpMessage(IMessage message, ToolData toolData)
        {
            StringBuilder dump = new StringBuilder();
            dump.AppendFormat("^^^^^^^^^^^^^^^^^^ Start Message (CLIENT {0}) ^^^^^^^^^^^^^^^^^^\n", IdStr);
            dump.Append(message.Dump());
            string props = UserPropertyList(message.UserPropertyMap);
            if (!string.IsNullOrEmpty(props))
            {
                dump.AppendFormat("User Properties:            {0}\n", props);
            }
            if (message.XmlContent != null)
            {
                dump.AppendFormat("XML Content:\n{0}\n", Encoding.UTF8.GetString(message.XmlContent));
            }
            if (toolData != null)
            {
                dump.Append("Tool Data:\n").Append(toolData);
            }
            dump.Append("^^^^^^^^^^^^^^^^^^ End Message ^^^^^^^^^^^^^^^^^^^^^^^^^^^\n");
            Console.Write(dump.ToString());
        }

        /// <summary>
        /// What the attachment slot holds as bytes, whatever object type the message is.
        /// </summary>
        private static byte[] PayloadBytes(IMessage message)
        {
            switch (SDTUtils.GetContainer(message))
            {
                case IMapContainer map:
                    return map.GetField(PAYLOAD_FIELD)?.Value as byte[];
                case IStreamContainer stream:
                    return stream.HasNext() ? stream.GetNext().Value as byte[] : null;
            }
            string text = SDTUtils.GetText(message);
            return (text != null) ? Encoding.Latin1.GetBytes(text) : message.BinaryAttachment;
        }

        private static MessageObjectType ObjectTypeOf(IMessage message)
        {
            ISDTContainer container = SDTUtils.GetContainer(message);
            if (container != null)
            {
                return (container is IMapContainer) ? MessageObjectType.Map : MessageObjectType.Stream;
            }
            return (SDTUtils.GetText(message) != null) ? MessageObjectType.Text : MessageObjectType.Binary;
        }

        /// <summary>
        /// CRC-32 of the bytes from offset on; 0 (which tool data treats as absent) when there are none.
        /// </summary>
        private static int Crc(byte[] data, int offset)
        {
            return (data == null || offset >= data.Length) ? 0 : (int)Crc32.HashToUInt32(data.AsSpan(offset));
        }

        /// <summary>
        /// The user data the user data check expects: the CRC-32 of XML content and payload.
        /// </summary>
        private static byte[] UserDataCrc(byte[] xml, byte[] payload)
        {
            Crc32 crc = new Crc32();
            crc.Append(xml ?? Array.Empty<byte>());
            crc.Append(payload ?? Array.Empty<byte>());
            return crc.GetCurrentHash();
        }

        /// <summary>
        /// Deserializes a received message's payload through the schema registry and counts the
        /// result; nothing to do without serdes. The user properties are the serde headers; the
        /// Avro encoding header, which only the Avro serializer writes, picks the deserializer, so
        /// a receiver needs no schema files of its own.
        /// </summary>
        private void ReceiveSerdes(IMessage message)
        {
            if (!ClientProps.WantSERDES)
            {
                return;
            }
            Dictionary<string, object> headers = new Dictionary<string, object>();
            foreach (KeyValuePair<string, ISDTField> entry in Entries(message.UserPropertyMap))
            {
                headers[entry.Key] = entry.Value.Value;
            }
            string destination = message.Destination.Name;
            byte[] payload = PayloadBytes(message) ?? Array.Empty<byte>();
            CountSerdes(false, () =>
            {
                if (headers.ContainsKey(AvroHeaders.EncodingType))
                {
                    Serde(ref m_avroDeserializer, props => Configured(new AvroDeserializer<GenericRecord>(), props), true).Deserialize(destination, payload, headers);
                }
                else
                {
                    Serde(ref m_jsonDeserializer, props => Configured(new JsonSchemaDeserializer<JsonNode>(), props), true).Deserialize(destination, payload, headers);
                }
            });
        }

        /// <summary>
        /// Runs a serialization (or a deserialization) and counts it in RxStats, where the report
        /// reads it, as OK, a validation failure (the JSON did not match its schema) or another
        /// failure, such as an unreachable registry; true when it succeeded.
        /// </summary>
        private bool CountSerdes(bool serialize, Action serde)
        {
            PerfStats.StatType okStat = serialize ? PerfStats.StatType.NumMsgsSerializeOk : PerfStats.StatType.NumMsgsDeserializeOk;
            PerfStats.StatType stat = okStat;
            try
            {
                serde();
            }
            catch (JsonSchemaValidationException ex)
            {
                stat = serialize ? PerfStats.StatType.NumMsgsSerializeValidationFail : PerfStats.StatType.NumMsgsDeserializeValidationFail;
                logger.Error("CLIENT {0}: {1}", IdStr, ex.Message);
            }
            catch (Exception ex)
            {
                stat = serialize ? PerfStats.StatType.NumMsgsSerializeFail : PerfStats.StatType.NumMsgsDeserializeFail;
                logger.Error("CLIENT {0}: {1}", IdStr, (ex.InnerException != null) ? ex.Message + ": " + ex.InnerException.Message : ex.Message);
            }
            // Publishers count from their own threads; the receive path already holds the lock.
            lock (m_rxLock)
            {
                RxStats.IncStat(stat);
            }
            return stat == okStat;
        }

        /// <summary>
        /// A serializer or deserializer of the client, made from its settings on first use, so a
        /// setting that suits one schema type only (such as the Avro record id strategy) fails no
        /// other type's messages; a failure is counted by the caller and tried again next time.
        /// </summary>
        private T Serde<T>(ref T serde, Func<IDictionary<string, object>, T> make, bool receiving) where T : class
        {
            lock (m_serdesLock)
            {
                return serde ??= make(SerdesProps(receiving));
            }
        }

        private static ISerializer<T> Configured<T>(IAsyncSerializer<T> serializer, IDictionary<string, object> props)
        {
            serializer.Configure(props);
            return serializer.AsSyncOverAsync();
        }

        private static IDeserializer<T> Configured<T>(IAsyncDeserializer<T> deserializer, IDictionary<string, object> props)
        {
            deserializer.Configure(props);
            return deserializer.AsSyncOverAsync();
        }

        /// <summary>
        /// The serde settings. SchemaRegistryDisableSchemaValidation (-srdsv) is the publishers'
        /// JSON validation; receivers validate only with SchemaRegistrySchemaValidationInCallback
        /// (-srvc), whatever the publishers do.
        /// </summary>
        private IDictionary<string, object> SerdesProps(bool receiving)
        {
            IDictionary<string, object> props = SerdesUtils.ConvertRuntimePropsToSerdesProps(ClientProps, IdStr);
            if (receiving)
            {
                props[JsonSchemaPropertyKeys.ValidateSchema] = ClientProps.SchemaRegistrySchemaValidationInCallback;
            }
            return props;
        }

        /// <summary>
        /// Extracts a received message's trace context and starts its receive span; nothing to do
        /// without trace propagation.
        /// </summary>
        private void ExtractTrace(IMessage message)
        {
            if (ClientProps.WantTraceContextProp)
            {
                ActivityContext sent = TraceUtils.ExtractContext(message).ActivityContext;
                // Copied, the sender's context parents the receive span, which joins its trace;
                // otherwise the receive span starts a trace of its own that links to it.
                bool copy = ClientProps.WantTraceCopyReceiveContext;
                ActivityLink[] links = (!copy && sent != default) ? new[] { new ActivityLink(sent) } : null;
                activitySource.StartActivity(message.Destination + " receive", ActivityKind.Consumer, copy ? sent : default, null, links)?.Dispose();
            }
        }

        /// <summary>
        /// The broker's capabilities, keyed by CapabilityType name.
        /// </summary>
        public Dictionary<string, string> GetRtrCapabilities()
        {
            return Enum.GetValues<CapabilityType>().ToDictionary(c => c.ToString(), c => Convert.ToString(m_session.GetCapability(c)));
        }

        /// <summary>
        /// A session receive counter, or from TX_STAT_OFFSET on a transmit counter.
        /// </summary>
        public long GetSdkStat(int stat)
        {
            return (stat < TX_STAT_OFFSET) ? m_session.GetRxStat(stat) : m_session.GetTxStat(stat - TX_STAT_OFFSET);
        }

        /// <summary>
        /// Client id, session name, state and settings.
        /// </summary>
        public override string ToString()
        {
            StringBuilder dump = new StringBuilder();
            dump.AppendFormat("CLIENT {0}: session {1}, {2}\n", IdStr, m_session.ClientName, m_state.ToString().ToLower());
            dump.Append(ClientProps.ToString());
            return dump.ToString();
        }

        #region Publishing and subscribing
        /// <summary>Settings of the transmit statistics (tool data wanted or not).</summary>
        public StatsProperties TxStatsProps
        {
            set { m_txStatsProps = value; }
        }

        /// <summary>Set when an asynchronous publish error was reported.</summary>
        public bool AsyncExceptionOccured
        {
            get { return m_asyncExceptionOccured; }
            set { m_asyncExceptionOccured = value; }
        }

        /// <summary>Clears the receive statistics.</summary>
        public void ResetStats()
        {
            lock (m_rxLock)
            {
                RxStats.ResetStats();
            }
        }

        /// <summary>Resumes handing received messages to the statistics, and the flows' deliveries.</summary>
        public void StartData()
        {
            m_dataStopped = false;
            ForEachFlow(flow => flow.Start());
        }

        /// <summary>
        /// Stops handing received direct messages to the statistics (they are dropped meanwhile)
        /// and pauses the flows, whose messages wait at the broker.
        /// </summary>
        public void StopData()
        {
            m_dataStopped = true;
            ForEachFlow(flow => flow.Stop());
        }

        /// <summary>Adds or removes topic or XPath subscriptions, on behalf of clientName when given.</summary>
        public void SubscriptionUpdate(List<string> subscriptions, bool isAdding, string clientName, SubscriptionType subscriptionType)
        {
            string owner = string.IsNullOrEmpty(clientName) ? null : clientName;
            foreach (string subscription in subscriptions)
            {
                if (subscriptionType == SubscriptionType.Xpe)
                {
                    if (isAdding)
                    {
                        m_session.SubscribeXpe(subscription, owner);
                    }
                    else
                    {
                        m_session.UnsubscribeXpe(subscription, owner);
                    }
                }
                else if (isAdding)
                {
                    m_session.Subscribe(ContextFactory.Instance.CreateTopic(subscription), owner);
                }
                else
                {
                    m_session.Unsubscribe(ContextFactory.Instance.CreateTopic(subscription), owner);
                }
                if (owner == null)
                {
                    RememberSubscription(subscription, subscriptionType, isAdding);
                }
            }
        }

        private void RememberSubscription(string subscription, SubscriptionType type, bool isAdding)
        {
            lock (m_subscriptionMemory)
            {
                if (isAdding)
                {
                    m_subscriptionMemory.Add((subscription, type));
                }
                else
                {
                    m_subscriptionMemory.Remove((subscription, type));
                }
            }
        }

        /// <summary>Applies the publish settings to the producer's messages.</summary>
        public void UpdatePublishProps(PublishProperties publishProps, int producerIdx, string transactedSessionName)
        {
            Producer producer = GetProducer(producerIdx);
            producer.Props = publishProps;
            producer.TransactedSessionName = transactedSessionName ?? "";
            // Every publisher numbers its messages from 1, so each needs a stream of its own in
            // the receivers' order check.
            producer.StreamId = Math.Max(publishProps.StreamIdOffset, 0) + (m_clientId - 1) * ClientProps.NumPubsPerClient + producerIdx;
            m_publishProps = publishProps;
        }

        /// <summary>Resets the producer's reusable messages.</summary>
        public void ResetMsg(int producerIdx)
        {
            GetProducer(producerIdx).Msgs.ForEach(msg => msg.Reset());
        }

        /// <summary>
        /// Sets the tool data of the next message: its id, latency stamp (sendTicks, the scheduled
        /// tick of a smooth publisher; 0: now) and transaction position (txId -1: none). It is
        /// encoded when the message is published, so later changes (Republished) still count.
        /// </summary>
        public void UpdateToolData(MsgProperties msg, long msgId, long sendTicks, long txId, int txMsgIdx, int txSize)
        {
            ToolData toolData = msg.ToolData;
            toolData.Clear();
            toolData.MsgId = msgId + m_publishProps.OrderOffset;
            if (m_txStatsProps.WantLatency)
            {
                toolData.Latency = (sendTicks != 0) ? sendTicks : HighResolutionCounter.GetTickCount();
            }
            if (txId != -1)
            {
                toolData.SetTransactionInfo(txId, txMsgIdx, txSize);
            }
        }

        /// <summary>Builds and sends one message.</summary>
        public void PublishMsg(MsgProperties msg, int producerIdx)
        {
            Producer producer = GetProducer(producerIdx);
            IMessage message = BuildMessage(msg, producer, ReusableMessage(producer, 0), false);
            try
            {
                ITransactedSession transacted = TransactedSessionOf(producer);
                if (transacted != null)
                {
                    transacted.Send(message);
                }
                else
                {
                    m_session.Send(message);
                }
            }
            finally
            {
                DisposeUnlessReusable(producer, message);
            }
        }

        /// <summary>Sends the messages in one call.</summary>
        public void publishSendMultiple(List<MsgProperties> msgs, int producerIdx)
        {
            Producer producer = GetProducer(producerIdx);
            IMessage[] messages = new IMessage[msgs.Count];
            // PubThread adds one message per message id, so a vector holds consecutive ids ending
            // with the last one's; a message listed twice has kept only its last tool data.
            long lastMsgId = msgs[msgs.Count - 1].ToolData.MsgId;
            try
            {
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (lastMsgId != 0)
                    {
                        msgs[i].ToolData.MsgId = lastMsgId - (msgs.Count - 1 - i);
                    }
                    messages[i] = BuildMessage(msgs[i], producer, ReusableMessage(producer, i), true);
                }
                ITransactedSession transacted = TransactedSessionOf(producer);
                if (transacted != null)
                {
                    // A transacted session takes one message at a time; its commit spools them together.
                    Array.ForEach(messages, transacted.Send);
                }
                else
                {
                    m_session.SendMultiple(messages);
                }
            }
            finally
            {
                foreach (IMessage message in messages.Where(m => m != null))
                {
                    DisposeUnlessReusable(producer, message);
                }
            }
        }

        private Producer GetProducer(int producerIdx)
        {
            return m_producers.GetOrAdd(producerIdx, idx => new Producer());
        }

        private static IMessage ReusableMessage(Producer producer, int index)
        {
            while (producer.Msgs.Count <= index)
            {
                producer.Msgs.Add(ContextFactory.Instance.CreateMessage());
            }
            return producer.Msgs[index];
        }

        /// <summary>
        /// Interop messages are made for one send; the producer's own are kept for the next.
        /// </summary>
        private static void DisposeUnlessReusable(Producer producer, IMessage message)
        {
            if (!producer.Msgs.Contains(message))
            {
                message.Dispose();
            }
        }

        /// <summary>
        /// The producer's transacted session, which holds its messages until the publisher commits;
        /// null when it publishes on the session.
        /// </summary>
        private ITransactedSession TransactedSessionOf(Producer producer)
        {
            return (producer.TransactedSessionName == "") ? null : m_transactedSessions[producer.TransactedSessionName].Session;
        }

        /// <summary>
        /// The message to send for msg: the structured-data interop message it names, or the
        /// producer's message rebuilt from msg and the publish settings. copyPayload gives it its
        /// own attachment when several messages are built before one send.
        /// </summary>
        private IMessage BuildMessage(MsgProperties msg, Producer producer, IMessage reusable, bool copyPayload)
        {
            PublishProperties props = producer.Props;
            IMessage message = reusable;
            if (msg.SdmId != 0)
            {
                // The receiver compares it field by field with its own copy, so nothing is added.
                message = InteropTest.createMessageByNumber(msg.SdmId);
            }
            else
            {
                message.Reset();
                IMapContainer userProps = null;
                IMapContainer UserProps() => userProps ??= message.CreateUserPropertyMap();
                message.XmlContent = msg.XmlPayload;
                message.AckImmediately = msg.ADAckImmediately;
                message.HttpContentType = msg.HttpContentType;
                message.HttpContentEncoding = msg.HttpContentEncoding;
                if (msg.ToolData.HasData())
                {
                    // Only a binary attachment can carry tool data in front of the payload, and a
                    // serialized one must stay whole.
                    bool toolDataInProps = ClientProps.WantUserPropToolData || msg.MessageObjectType != MessageObjectType.Binary || Serializes(msg);
                    EncodeToolData(msg, producer.StreamId, toolDataInProps ? UserProps() : null);
                }
                SetPayload(message, msg.MessageObjectType, msg.Attachment, copyPayload);
                if (m_txStatsProps.WantUDCheck)
                {
                    message.UserData = UserDataCrc(msg.XmlPayload, msg.Attachment);
                }
                if (ClientProps.WantMessageObjTypeCheck)
                {
                    UserProps().AddString(PROP_OBJECT_TYPE, msg.MessageObjectType.ToString());
                }
                if (!string.IsNullOrEmpty(msg.PartitionKey))
                {
                    UserProps().AddString(PROP_PARTITION_KEY, msg.PartitionKey);
                }
                ApplySerdes(message, msg);
            }
            message.Destination = msg.Topic ?? msg.Queue;
            message.DeliveryMode = props.MsgType;
            message.Cos = (MessageCos)props.UserCos;
            message.DMQEligible = props.DMQEligible;
            message.ElidingEligible = props.Eliding;
            message.DeliverToOne = props.PubToOne;
            message.TimeToLive = Math.Max(props.TTL, 0);
            InjectTrace(message, props);
            // Ack events return the key: with tool data, the publisher's id of the message.
            message.CorrelationKey = msg.ToolData.HasMsgId() ? msg.ToolData.MsgId - m_publishProps.OrderOffset : null;
            return message;
        }

        /// <summary>
        /// Completes the tool data (stream id, CRCs) and writes it to the front of the attachment,
        /// or to the user properties when props is given.
        /// </summary>
        private void EncodeToolData(MsgProperties msg, int streamId, IMapContainer props)
        {
            ToolData toolData = msg.ToolData;
            toolData.StreamId = streamId;
            if (m_txStatsProps.WantPayloadCheck)
            {
                toolData.CrcXmlPayload = Crc(msg.XmlPayload, 0);
                // In the attachment the CRC covers what follows the tool data, whose size counts
                // the CRC field itself.
                toolData.CrcBinAttach = 1;
                toolData.CrcBinAttach = Crc(msg.Attachment, (props == null) ? toolData.EncodedSize : 0);
            }
            if (props == null)
            {
                msg.UpdateAttachmentForToolData();
                return;
            }
            props.AddInt64(ToolData.PROP_MESSAGE_ID, toolData.MsgId);
            props.AddInt32(ToolData.PROP_STREAM_ID, toolData.StreamId);
            if (toolData.HasLatency())
            {
                props.AddInt64(ToolData.PROP_LATENCY, toolData.Latency);
            }
            if (toolData.HasCrcXmlPayload())
            {
                props.AddInt32(ToolData.PROP_CRC_XML_PAYLOAD, toolData.CrcXmlPayload);
            }
            if (toolData.HasCrcBinAttach())
            {
                props.AddInt32(ToolData.PROP_CRC_BIN_ATTACH, toolData.CrcBinAttach);
            }
            if (toolData.Republished)
            {
                props.AddBool(ToolData.PROP_REPUBLISHED, true);
            }
        }

        /// <summary>
        /// Puts the payload bytes in the attachment slot as the object type says: raw, as text
        /// (Latin-1, so every byte survives), or as the one field of a map or stream.
        /// </summary>
        private static void SetPayload(IMessage message, MessageObjectType type, byte[] payload, bool copyPayload)
        {
            switch (type)
            {
                case MessageObjectType.Text:
                    SDTUtils.SetText(message, (payload == null) ? "" : Encoding.Latin1.GetString(payload));
                    break;
                case MessageObjectType.Map:
                    IMapContainer map = SDTUtils.CreateMap(message, 0);
                    if (payload != null)
                    {
                        map.AddByteArray(PAYLOAD_FIELD, payload);
                    }
                    map.Close();
                    break;
                case MessageObjectType.Stream:
                    IStreamContainer stream = SDTUtils.CreateStream(message, 0);
                    if (payload != null)
                    {
                        stream.AddByteArray(payload);
                    }
                    stream.Close();
                    break;
                default:
                    message.BinaryAttachment = (copyPayload && payload != null) ? (byte[])payload.Clone() : payload;
                    break;
            }
        }

        /// <summary>
        /// Serializes the message's schema object into its payload through the schema registry,
        /// with the serde headers in its user properties; nothing to do without serdes or schema
        /// files. The serialized bytes take the attachment's place in the payload and user data
        /// checks. A message that fails to serialize is counted and still sent as built, so the
        /// publishers' counts and rates stay whole and receivers count it as a failure too.
        /// </summary>
        private void ApplySerdes(IMessage message, MsgProperties msg)
        {
            if (!Serializes(msg))
            {
                return;
            }
            Dictionary<string, object> headers = new Dictionary<string, object>();
            byte[] payload = null;
            if (!CountSerdes(true, () => payload = Serialize(msg.SchemaHelper, (msg.Topic ?? msg.Queue).Name, headers)))
            {
                return;
            }
            SetPayload(message, msg.MessageObjectType, payload, false);
            IMapContainer props = message.UserPropertyMap ?? message.CreateUserPropertyMap();
            foreach (KeyValuePair<string, object> header in headers)
            {
                if (header.Value is long id)
                {
                    props.AddInt64(header.Key, id);
                }
                else
                {
                    props.AddString(header.Key, Convert.ToString(header.Value));
                }
            }
            // BuildMessage put the tool data in the user properties (see Serializes).
            if (m_txStatsProps.WantPayloadCheck && msg.ToolData.HasData())
            {
                props.AddInt32(ToolData.PROP_CRC_BIN_ATTACH, Crc(payload, 0));
            }
            if (m_txStatsProps.WantUDCheck)
            {
                message.UserData = UserDataCrc(msg.XmlPayload, payload);
            }
        }

        /// <summary>
        /// Whether the message is published as a serialized schema object; its tool data then
        /// travels in the user properties, since the serialized bytes must stay whole.
        /// </summary>
        private bool Serializes(MsgProperties msg)
        {
            return ClientProps.WantSERDES && msg.SchemaHelper != null;
        }

        private byte[] Serialize(ISchemaHelper helper, string destination, IDictionary<string, object> headers)
        {
            object obj = helper.GetObject();
            return (helper.GetSchemaType() == SchemaType.Avro)
                ? Serde(ref m_avroSerializer, props => Configured(new AvroSerializer<GenericRecord>(), props), false).Serialize(destination, (GenericRecord)obj, headers)
                : Serde(ref m_jsonSerializer, props => Configured(new JsonSchemaSerializer<JsonNode>(), props), false).Serialize(destination, (JsonNode)obj, headers);
        }

        /// <summary>
        /// Injects the trace context and baggage into a message being published; nothing to do
        /// without trace propagation.
        /// </summary>
        private void InjectTrace(IMessage message, PublishProperties publishProps)
        {
            if (ClientProps.WantTraceContextProp)
            {
                using (Activity activity = activitySource.StartActivity(message.Destination + " publish", ActivityKind.Producer))
                {
                    // The carrier writes the transport context; an empty context leaves it unset
                    // and still writes the baggage.
                    TraceUtils.InjectContext(publishProps.WantTraceTransportContext ? activity.Context : default, message, publishProps.TraceBaggage);
                    if (publishProps.WantTraceCreationContext)
                    {
                        ITraceContextSetter creation = message.GetCreationContextSetter();
                        creation.TraceId = Convert.FromHexString(activity.TraceId.ToHexString());
                        creation.SpanId = Convert.FromHexString(activity.SpanId.ToHexString());
                        creation.Sampled = activity.Recorded;
                        creation.TraceState = activity.TraceStateString;
                    }
                }
            }
        }

        #endregion

        #region Guaranteed messaging, transactions, cache requests and session calls
        /// <summary>Set when the session reconnected after a replication failover.</summary>
        public bool ReplicationReconnecting
        {
            get { return m_replicationReconnecting; }
            set { m_replicationReconnecting = value; }
        }

        /// <summary>Id of the last published message the broker acknowledged.</summary>
        public long LastAckedMsgId
        {
            get { return Interlocked.Read(ref m_lastAckedMsgId); }
        }

        /// <summary>The last error response received (by the queue browsers); null when none.</summary>
        public SDKErrorInfo LastErrorResponse
        {
            get { return m_lastErrorResponse; }
            set { m_lastErrorResponse = value; }
        }

        /// <summary>Forgets the last error response.</summary>
        public void ClearLastErrorResponse()
        {
            m_lastErrorResponse = null;
        }

        /// <summary>
        /// A consumer flow of the client, with what its handlers need.
        /// </summary>
        private sealed class FlowEntry
        {
            public IEndpoint Endpoint;
            /// <summary>Null until CreateFlow returns; lock on the entry to read it.</summary>
            public IFlow Flow;
            public readonly FlowStatus Status = new FlowStatus();
            /// <summary>Outcomes to settle with in turn; null: accept.</summary>
            public SettlementUtil Settlement;
            /// <summary>The tool settles each message; otherwise the API or the transaction does.</summary>
            public bool ClientAck;
            /// <summary>The transacted session whose transactions the flow's messages belong to; null: none.</summary>
            public TransactedSessionEntry Transaction;
        }

        /// <summary>
        /// Binds flows on durable topic endpoints, each on topic i (cycled); or unbinds them,
        /// with unsubscribe also dropping each endpoint's topic and messages.
        /// </summary>
        public void TopicUpdate(List<string> dteList, List<string> topicList, List<string> selectorList, bool isAdding, bool unsubscribe,
            bool noLocal, bool wantActiveFlowIndication, string transactedSessionName, int flowReconnectAttempts, int flowReconnectIntervalInMsecs,
            bool wantReplay, string wantReplayFromDate, string wantReplayFromMsgId, List<string> settlementPatterns, List<string> requiredSettlements)
        {
            List<IEndpoint> endpoints = dteList.Select(dte => (IEndpoint)ContextFactory.Instance.CreateDurableTopicEndpoint(dte)).ToList();
            if (isAdding)
            {
                BindFlows(endpoints, topicList, selectorList, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts,
                    flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
                return;
            }
            UnbindFlows(endpoints.Contains);
            if (unsubscribe)
            {
                endpoints.ForEach(endpoint => m_session.Unsubscribe((ITopicEndpoint)endpoint));
            }
        }

        /// <summary>Binds or unbinds flows on queues.</summary>
        public void QueueUpdate(List<string> queueList, List<string> selectorList, bool isAdding, bool noLocal, bool wantActiveFlowIndication,
            string transactedSessionName, int flowReconnectAttempts, int flowReconnectIntervalInMsecs, bool wantReplay, string wantReplayFromDate,
            string wantReplayFromMsgId, List<string> settlementPatterns, List<string> requiredSettlements)
        {
            List<IEndpoint> endpoints = queueList.Select(queue => (IEndpoint)ContextFactory.Instance.CreateQueue(queue)).ToList();
            if (!isAdding)
            {
                UnbindFlows(endpoints.Contains);
                return;
            }
            BindFlows(endpoints, null, selectorList, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts,
                flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
        }

        /// <summary>
        /// Creates numEndpoints temporary topic endpoints (on the topics, cycled) or queues and binds
        /// a flow to each; returns their names, which any client may publish to.
        /// </summary>
        public List<string> TempEndpointUpdate(bool isTopic, int numEndpoints, List<string> topicsList, List<string> selectorsList, int maxMsgSize,
            int quota, EndpointPermission? permission, int respectTTL, bool noLocal, bool wantActiveFlowIndication,
            EndpointDiscardBehavior? discardNotifySender, int maxMsgRedelivery, string transactedSessionName, int flowReconnectAttempts,
            int flowReconnectIntervalInMsecs, bool wantReplay, string wantReplayFromDate, string wantReplayFromMsgId,
            List<string> settlementPatterns, List<string> requiredSettlements)
        {
            EndpointProperties props = CreateEndpointProperties(null, maxMsgSize, quota, permission, respectTTL, discardNotifySender, maxMsgRedelivery);
            List<IEndpoint> endpoints = new List<IEndpoint>();
            for (int i = 0; i < numEndpoints; i++)
            {
                endpoints.Add(isTopic ? m_session.CreateTemporaryTopicEndpoint(props) : m_session.CreateTemporaryQueue(props));
            }
            BindFlows(endpoints, topicsList, selectorsList, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts,
                flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
            return endpoints.Select(endpoint => endpoint.Name).ToList();
        }

        /// <summary>
        /// Provisions or removes durable queues or topic endpoints. With IgnoreExistsErrors an
        /// endpoint that already exists (or is already gone) is passed over: several clients given
        /// the same endpoints each try.
        /// </summary>
        public void EndpointProvisioning(List<string> endpointList, bool isTopic, bool isAdding, EndpointAccessType? accessType, int maxMsgSize,
            int quota, EndpointPermission? permission, int respectTTL, EndpointDiscardBehavior? discardNotifySender, int maxMsgRedelivery)
        {
            EndpointProperties props = CreateEndpointProperties(accessType, maxMsgSize, quota, permission, respectTTL, discardNotifySender, maxMsgRedelivery);
            foreach (string name in endpointList)
            {
                IEndpoint endpoint = isTopic ? ContextFactory.Instance.CreateDurableTopicEndpoint(name) : ContextFactory.Instance.CreateQueue(name);
                if (UnlessExistsError(isAdding, name, () =>
                    {
                        if (isAdding)
                        {
                            m_session.Provision(endpoint, props);
                        }
                        else
                        {
                            m_session.Deprovision(endpoint);
                        }
                    }))
                {
                    logger.Info("CLIENT {0}: {1} {2}", IdStr, isAdding ? "provisioned" : "deprovisioned", name);
                }
            }
        }

        /// <summary>
        /// Adds or removes topic subscriptions on a queue; removing them from a queue already gone
        /// is passed over with IgnoreExistsErrors.
        /// </summary>
        public void MapTopics(string queueName, List<string> topicsList, bool isAdding)
        {
            IQueue queue = ContextFactory.Instance.CreateQueue(queueName);
            foreach (string topic in topicsList)
            {
                ITopic subscription = ContextFactory.Instance.CreateTopic(topic);
                if (isAdding)
                {
                    m_session.Subscribe(queue, subscription);
                }
                else
                {
                    UnlessExistsError(false, queueName, () => m_session.Unsubscribe(queue, subscription));
                }
            }
        }

        /// <summary>Unbinds the flows of the client's temporary endpoints, which removes them.</summary>
        public void UnbindAllTempEndpoints()
        {
            UnbindFlows(endpoint => endpoint.IsTemporary);
        }

        /// <summary>
        /// Up/down and active-flow state of the client's flow on an endpoint, as its flow events
        /// told; down and unknown when the client has none there.
        /// </summary>
        public FlowStatus GetFlowStatus(string epName, EndpointType epType)
        {
            lock (m_flows)
            {
                FlowEntry entry = m_flows.FirstOrDefault(e => e.Endpoint.Name == epName && (e.Endpoint is IQueue) == (epType == EndpointType.Queue));
                return (entry == null) ? new FlowStatus() : new FlowStatus(entry.Status.IsUp, entry.Status.AfiState);
            }
        }

        /// <summary>
        /// Runs an endpoint operation; returns false when it failed because the endpoint already
        /// exists (adding) or does not (removing) and IgnoreExistsErrors says to go on.
        /// </summary>
        private bool UnlessExistsError(bool isAdding, string name, Action operation)
        {
            try
            {
                operation();
                return true;
            }
            catch (OperationErrorException ex) when (ClientProps.IgnoreExistsErrors
                && ex.ErrorInfo.SubCode == (isAdding ? SDKErrorSubCode.EndpointAlreadyExists : SDKErrorSubCode.UnknownEndpoint))
            {
                logger.Info("CLIENT {0}: {1}: {2}", IdStr, name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Endpoint settings from the tool's options; null and -1 leave the API's defaults.
        /// </summary>
        private static EndpointProperties CreateEndpointProperties(EndpointAccessType? accessType, int maxMsgSize, int quota,
            EndpointPermission? permission, int respectTTL, EndpointDiscardBehavior? discardNotifySender, int maxMsgRedelivery)
        {
            EndpointProperties props = new EndpointProperties();
            props.AccessType = accessType ?? props.AccessType;
            props.Permission = permission ?? props.Permission;
            props.DiscardBehavior = discardNotifySender ?? props.DiscardBehavior;
            props.MaxMsgSize = OrApiDefault(maxMsgSize, props.MaxMsgSize);
            props.QuotaMB = OrApiDefault(quota, props.QuotaMB);
            props.RespectsTTL = (respectTTL != -1) ? (respectTTL == 1) : props.RespectsTTL;
            props.MaxMsgRedelivery = OrApiDefault(maxMsgRedelivery, props.MaxMsgRedelivery);
            return props;
        }

        /// <summary>
        /// Binds a flow to each endpoint; a topic endpoint's takes topic i, every flow selector i
        /// and settlement pattern i (all cycled; the client's patterns without a list).
        /// </summary>
        private void BindFlows(List<IEndpoint> endpoints, List<string> topicList, List<string> selectorList, bool noLocal, bool wantActiveFlowIndication,
            string transactedSessionName, int flowReconnectAttempts, int flowReconnectIntervalInMsecs, bool wantReplay, string wantReplayFromDate,
            string wantReplayFromMsgId, List<string> settlementPatterns, List<string> requiredSettlements)
        {
            for (int i = 0; i < endpoints.Count; i++)
            {
                string settlement = Nth(settlementPatterns, i) ?? ClientProps.SettlementPattern;
                // The API refuses to settle with an outcome the flow did not ask for.
                string outcomes = (settlement + (Nth(requiredSettlements, i) ?? ClientProps.RequiredSettlementPattern)).ToUpperInvariant();
                FlowProperties props = new FlowProperties
                {
                    Selector = Nth(selectorList, i),
                    NoLocal = noLocal,
                    ActiveFlowIndication = wantActiveFlowIndication,
                    RequiredOutcomeFailed = outcomes.Contains('F'),
                    RequiredOutcomeRejected = outcomes.Contains('R'),
                    ReplayStart = ReplayStart(wantReplay, wantReplayFromDate, wantReplayFromMsgId),
                };
                props.MaxReconnectTries = OrApiDefault(flowReconnectAttempts, props.MaxReconnectTries);
                props.ReconnectRetryIntervalMs = OrApiDefault(flowReconnectIntervalInMsecs, props.ReconnectRetryIntervalMs);
                props.WindowSize = OrApiDefault(ClientProps.ADSubscribeWindowSize, props.WindowSize);
                string topicName = (endpoints[i] is ITopicEndpoint) ? Nth(topicList, i) : null;
                ITopic topic = (topicName == null) ? null : ContextFactory.Instance.CreateTopic(topicName);
                CreateFlow(endpoints[i], topic, props, settlement, transactedSessionName);
            }
        }

        private static string Nth(List<string> list, int i)
        {
            return (list == null || list.Count == 0) ? null : list[i % list.Count];
        }

        /// <summary>
        /// Where a flow replays from: after a message id, from a date (UTC unless it says), from
        /// the beginning, or null for no replay.
        /// </summary>
        private static ReplayStartLocation ReplayStart(bool wantReplay, string fromDate, string afterMsgId)
        {
            if (!string.IsNullOrEmpty(afterMsgId))
            {
                return ReplayStartLocation.AfterMessageId(afterMsgId);
            }
            if (!string.IsNullOrEmpty(fromDate))
            {
                return ReplayStartLocation.FromDate(DateTime.Parse(fromDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal));
            }
            return wantReplay ? ReplayStartLocation.Beginning() : null;
        }

        /// <summary>
        /// Creates a flow on the session, or on the transacted session named, whose messages then
        /// belong to its transactions (settled by them, not by the tool).
        /// </summary>
        private void CreateFlow(IEndpoint endpoint, ITopic topic, FlowProperties props, string settlementPattern, string transactedSessionName)
        {
            bool transacted = !string.IsNullOrEmpty(transactedSessionName);
            FlowEntry entry = new FlowEntry
            {
                Endpoint = endpoint,
                Settlement = string.IsNullOrEmpty(settlementPattern) ? null : new SettlementUtil(settlementPattern),
                Transaction = transacted ? m_transactedSessions[transactedSessionName] : null,
            };
            entry.ClientAck = !transacted && (ClientProps.ClientAck || entry.Settlement != null);
            props.AckMode = entry.ClientAck ? MessageAckMode.ClientAck : MessageAckMode.AutoAck;
            EventHandler<MessageEventArgs> onMessage = (sender, args) => OnFlowMessage(entry, args.Message);
            EventHandler<FlowEventArgs> onEvent = (sender, args) => OnFlowEvent(entry, args);
            // The first messages may reach the handler before CreateFlow returns: it waits here.
            lock (entry)
            {
                entry.Flow = transacted
                    ? entry.Transaction.Session.CreateFlow(props, endpoint, topic, onMessage, onEvent)
                    : m_session.CreateFlow(props, endpoint, topic, onMessage, onEvent);
            }
            lock (m_flows)
            {
                m_flows.Add(entry);
            }
        }

        /// <summary>
        /// Closes the flows on the endpoints chosen: their unsettled messages go back to the
        /// endpoint, and a temporary endpoint goes with its flow.
        /// </summary>
        private void UnbindFlows(Predicate<IEndpoint> which)
        {
            List<FlowEntry> unbound;
            lock (m_flows)
            {
                unbound = m_flows.FindAll(entry => which(entry.Endpoint));
                m_flows.RemoveAll(unbound.Contains);
            }
            unbound.ForEach(entry => entry.Flow.Dispose());
        }

        private void ForEachFlow(Action<IFlow> action)
        {
            lock (m_flows)
            {
                m_flows.ForEach(entry => action(entry.Flow));
            }
        }

        /// <summary>
        /// A flow's message takes the common receive path, then is settled as the pattern says
        /// when the tool acknowledges.
        /// </summary>
        private void OnFlowMessage(FlowEntry entry, IMessage message)
        {
            using (message)
            {
                IFlow flow;
                lock (entry)
                {
                    flow = entry.Flow;
                }
                if (entry.Transaction != null && !CountTransactedMessage(entry.Transaction))
                {
                    return;
                }
                ProcessReceivedMessage(message, flow);
                if (entry.ClientAck)
                {
                    flow.Settle(message.ADMessageId, entry.Settlement?.GenNextOutcome() ?? MessageOutcome.Accepted);
                }
            }
        }

        private void OnFlowEvent(FlowEntry entry, FlowEventArgs args)
        {
            switch (args.Event)
            {
                case FlowEvent.Up:
                case FlowEvent.Down:
                    entry.Status.IsUp = (args.Event == FlowEvent.Up);
                    break;
                case FlowEvent.Active:
                case FlowEvent.Inactive:
                    entry.Status.AfiState = (args.Event == FlowEvent.Active) ? ActiveFlowIndicationType.ACTIVE : ActiveFlowIndicationType.INACTIVE;
                    break;
            }
            logger.Info("CLIENT {0}: flow event {1} on {2} ({3} {4})", IdStr, args.Event, entry.Endpoint.Name, args.ResponseCode, args.Info);
        }

        /// <summary>
        /// A transacted session of the client: its transaction size and rollback interval, and how
        /// far its flows' open transaction has got. Lock on the entry to end a transaction.
        /// </summary>
        private sealed class TransactedSessionEntry
        {
            public ITransactedSession Session;
            public long Size;
            public int RollbackInterval;
            /// <summary>Messages the flows consumed in the open transaction.</summary>
            public long NumConsumed;
            /// <summary>Transactions ended on the receive side.</summary>
            public long NumTransactions;
        }

        /// <summary>
        /// Opens a transacted session, closed by the broker after idleTime ms without a send or
        /// commit (0: never); returns the name flows and publishers take it by. Its flows' messages
        /// are committed every transactionSize messages, every rollbackInterval-th transaction (0:
        /// none) rolled back instead; publishers end their own transactions.
        /// </summary>
        public string OpenTransactedSession(long transactionSize, int rollbackInterval, int transactionIdleTime)
        {
            TransactedSessionEntry tx = new TransactedSessionEntry
            {
                Session = m_session.CreateTransactedSession(new TransactedSessionProperties { IdleTimeoutMs = transactionIdleTime }),
                Size = transactionSize,
                RollbackInterval = rollbackInterval,
            };
            string name = IdStr + "/tx" + Interlocked.Increment(ref m_numTransactedSessionsOpened);
            m_transactedSessions[name] = tx;
            logger.Info("CLIENT {0}: opened transacted session {1}", IdStr, name);
            return name;
        }

        /// <summary>
        /// Counts a message of a transacted flow. The API counts a message consumed once its handler
        /// has returned, so a full transaction ends when the message after its last one arrives;
        /// the last one is ended by CommitTransaction. False when that end was a rollback: it took
        /// back the message in hand too, which comes again after the rolled-back ones.
        /// </summary>
        private bool CountTransactedMessage(TransactedSessionEntry tx)
        {
            lock (tx)
            {
                if (tx.NumConsumed >= tx.Size)
                {
                    bool rollback = tx.RollbackInterval > 0 && (tx.NumTransactions + 1) % tx.RollbackInterval == 0;
                    try
                    {
                        EndTransaction(tx, rollback);
                        if (rollback)
                        {
                            return false;
                        }
                    }
                    catch (OperationErrorException ex)
                    {
                        // No caller to tell on the dispatcher thread; the message still counts.
                        logger.Error("CLIENT {0}: ending a transaction failed: {1}", IdStr, ex.Message);
                    }
                }
                tx.NumConsumed++;
                return true;
            }
        }

        /// <summary>
        /// Commits or rolls back the transaction of the session's flows. The order check goes back to
        /// where the last commit left it, as the rolled-back messages are delivered again.
        /// </summary>
        private void EndTransaction(TransactedSessionEntry tx, bool rollback)
        {
            (rollback ? (Action)tx.Session.Rollback : tx.Session.Commit)();
            tx.NumConsumed = 0;
            tx.NumTransactions++;
            lock (m_rxLock)
            {
                (rollback ? (Action)RxStats.Rollback : RxStats.Commit)();
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug("CLIENT {0}: transaction {1} {2}", IdStr, tx.NumTransactions, rollback ? "rolled back" : "committed");
            }
        }

        /// <summary>Commits or rolls back the open transaction of a transacted session's flows.</summary>
        public void CommitTransaction(string sessionName, bool wantRollback)
        {
            TransactedSessionEntry tx = m_transactedSessions[sessionName];
            lock (tx)
            {
                EndTransaction(tx, wantRollback);
            }
        }

        /// <summary>
        /// Commits or rolls back what the producer sent on its transacted session; a failed commit
        /// throws, the transaction rolled back, and the publisher sends it again.
        /// </summary>
        public void CommitTransactionOnCurrPub(int producerIdx, bool wantRollback)
        {
            ITransactedSession session = TransactedSessionOf(GetProducer(producerIdx));
            (wantRollback ? (Action)session.Rollback : session.Commit)();
        }

        /// <summary>Closes a transacted session, rolling back its open transaction and closing its flows.</summary>
        public void CloseTransactedSession(string sessionName)
        {
            if (m_transactedSessions.TryRemove(sessionName, out TransactedSessionEntry tx))
            {
                tx.Session.Dispose();
            }
        }

        /// <summary>Closes every transacted session of the client.</summary>
        public void CloseAllTransactedSessions()
        {
            foreach (string name in m_transactedSessions.Keys)
            {
                CloseTransactedSession(name);
            }
        }

        /// <summary>Creates a browser on a queue, which reads its messages without consuming them.</summary>
        public IBrowser CreateBrowser(string queueName, BrowserProperties browserProps)
        {
            return m_session.CreateBrowser(ContextFactory.Instance.CreateQueue(queueName), browserProps);
        }

        /// <summary>
        /// Counts and checks a browsed message as a received one; the browser's caller disposes or
        /// removes it.
        /// </summary>
        public void HandleBrowsedMessage(IMessage message)
        {
            ProcessReceivedMessage(message, null);
        }

        /// <summary>
        /// Sends one cache request per topic, subscribing to it first when asked; a request that
        /// does not wait is counted when its completion event comes.
        /// </summary>
        public void CacheRequest(List<string> topicList, bool subscribe, CacheLiveDataAction liveDataAction, bool waitForConfirm, long minSeq, long maxSeq)
        {
            if (m_cacheSession == null)
            {
                throw new InvalidOperationException("CLIENT " + IdStr + ": cache requests need a cache name");
            }
            foreach (string topic in topicList)
            {
                CacheRequestResult result = m_cacheSession.SendCacheRequest(Interlocked.Increment(ref m_cacheRequestId), ContextFactory.Instance.CreateTopic(topic),
                    subscribe, liveDataAction, waitForConfirm, minSeq, maxSeq);
                if (subscribe)
                {
                    RememberSubscription(topic, SubscriptionType.Topic, true);
                }
                lock (m_rxLock)
                {
                    RxStats.IncStat(PerfStats.StatType.NumCacheReqSent);
                }
                CountCacheResult(result);
            }
        }

        private CacheSessionProperties CreateCacheSessionProperties()
        {
            ClientProperties p = ClientProps;
            CacheSessionProperties props = new CacheSessionProperties { CacheName = p.CacheName };
            props.MaxMessagesPerTopic = OrApiDefault(p.CacheMaxMsgsPerTopic, props.MaxMessagesPerTopic);
            props.MaxAgeSeconds = OrApiDefault(p.CacheMaxAge, props.MaxAgeSeconds);
            props.TimeoutMs = OrApiDefault(p.CacheTimeoutInMsecs, props.TimeoutMs);
            return props;
        }

        private void OnCacheRequestDone(object sender, CacheRequestEventArgs args)
        {
            CountCacheResult(args.Result);
        }

        /// <summary>
        /// Counts how a request ended; as PerfStats has it, the responses are the OK and the
        /// incomplete ends, not the errors.
        /// </summary>
        private void CountCacheResult(CacheRequestResult result)
        {
            PerfStats.StatType? stat = result switch
            {
                CacheRequestResult.Ok => PerfStats.StatType.NumCacheReqOk,
                CacheRequestResult.IncompleteNoData => PerfStats.StatType.NumCacheReqIncompNoData,
                CacheRequestResult.IncompleteSuspect => PerfStats.StatType.NumCacheReqIncompSuspect,
                CacheRequestResult.IncompleteTimeout => PerfStats.StatType.NumCacheReqIncompTimeout,
                CacheRequestResult.IncompleteCancelled => PerfStats.StatType.NumCacheReqIncompCancelled,
                CacheRequestResult.Error => PerfStats.StatType.NumCacheReqError,
                // InProgress: the completion event tells the end.
                _ => null
            };
            if (stat == null)
            {
                return;
            }
            lock (m_rxLock)
            {
                if (result != CacheRequestResult.Error)
                {
                    RxStats.IncStat(PerfStats.StatType.NumCacheRespRecv);
                }
                RxStats.IncStat(stat.Value);
            }
        }

        /// <summary>Cancels the client's outstanding cache requests.</summary>
        public void CancelCacheRequests()
        {
            m_cacheSession?.CancelCacheRequests();
        }

        /// <summary>Forgets the subscriptions the client adds again when it reconnects.</summary>
        public void ClearSubscriptionMemory()
        {
            lock (m_subscriptionMemory)
            {
                m_subscriptionMemory.Clear();
            }
        }

        /// <summary>
        /// Sends the request text on the topic and waits for the reply text.
        /// </summary>
        public string RequestReply(string topic, string request)
        {
            using (IMessage message = ContextFactory.Instance.CreateMessage())
            {
                message.Destination = ContextFactory.Instance.CreateTopic(topic);
                SDTUtils.SetText(message, request);
                using (IMessage reply = m_session.SendRequest(message, WAIT_TIMEOUT_MS))
                {
                    return SDTUtils.GetText(reply);
                }
            }
        }

        /// <summary>
        /// Answers a received request with its own text, as an echo server would.
        /// </summary>
        private void AnswerRequest(IMessage request)
        {
            using (IMessage reply = ContextFactory.Instance.CreateMessage())
            {
                SDTUtils.SetText(reply, SDTUtils.GetText(request));
                m_session.SendReply(request, reply);
            }
        }

        /// <summary>The session's client name.</summary>
        public string GetClientName()
        {
            return m_session.ClientName;
        }

        /// <summary>Renames the connected session.</summary>
        public void SetClientName(string name)
        {
            m_session.ModifyClientName(name);
        }

        /// <summary>Sets new OAuth tokens for the next reconnect.</summary>
        public void UpdateAuthOnReconnect(string accessToken, string idToken)
        {
            m_session.UpdateOAuth2Tokens(accessToken, idToken);
        }

        /// <summary>
        /// Details of the last received message; see GetLastMessagesDetail.
        /// </summary>
        public LastMessageDetails GetLastMessageDetails()
        {
            return GetLastMessagesDetail(1)[0];
        }

        /// <summary>
        /// Details of the last numMsgs received messages, oldest first. Each message's details are
        /// handed out once: the call waits for numMsgs not handed out yet and takes all that are
        /// kept; QueueTimeoutException when they do not come in time.
        /// </summary>
        public List<LastMessageDetails> GetLastMessagesDetail(int numMsgs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(WAIT_TIMEOUT_MS);
            lock (m_lastMessages)
            {
                while (m_lastMessages.Count < numMsgs)
                {
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(m_lastMessages, left))
                    {
                        throw new QueueTimeoutException();
                    }
                }
                List<LastMessageDetails> last = m_lastMessages.Skip(m_lastMessages.Count - numMsgs).ToList();
                m_lastMessages.Clear();
                return last;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using BrarariaSystems.Solclient.Messaging.Cache;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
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

        private readonly object m_lock = new object();
        private readonly ISession m_session;
        private volatile ClientStateType m_state = ClientStateType.Down;

        /// <summary>
        /// Creates the client's session from the context; it connects on Connect.
        /// </summary>
        /// <param name="clientId">1-based client number, used in the generated names.</param>
        public CscsmpClient(int clientId, ClientProperties clientProps, PerfStats rxStats, StatsProperties rxStatsProps, IContext context)
        {
            ClientProps = clientProps;
            RxStats = rxStats;
            IdStr = clientProps.GenerateClientIdStr(clientId);
            m_session = context.CreateSession(CreateSessionProperties(clientId), OnMessage, OnSessionEvent);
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

        private SessionProperties CreateSessionProperties(int clientId)
        {
            ClientProperties p = ClientProps;
            SessionProperties props = new SessionProperties
            {
                Host = p.Host,
                VPNName = p.Vpn,
                Password = p.Password,
                ClientDescription = p.Description,
                ReconnectRetries = p.ReconnectRetries,
                ReconnectRetriesWaitInMsecs = p.ReeconnectWaitTimeInMsecs,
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
            };
            // As DisplayUtils.ClientNameDetails reports them: without a username, certificate and
            // Kerberos logins take the router's; without a prefix the API names the session.
            bool routerUsername = p.Username == "" && (p.AuthenticationScheme == "client-certificate" || p.AuthenticationScheme == "kerberos");
            props.UserName = routerUsername ? null : p.GenerateClientUsername(clientId);
            props.ClientName = (p.ClientNamePrefix == "" || p.WantChangeClientName) ? null : p.GenerateClientName(clientId);
            // -1 leaves the API's default in place.
            if (p.KeepAliveIntervalInMsecs != -1)
            {
                props.KeepAliveIntervalInMsecs = p.KeepAliveIntervalInMsecs;
            }
            if (p.KeepAliveIntervalsLimit != -1)
            {
                props.KeepAliveIntervalsLimit = p.KeepAliveIntervalsLimit;
            }
            if (p.CompressionLevel != -1)
            {
                props.CompressionLevel = p.CompressionLevel;
            }
            if (p.PayloadCompressionLevel != -1)
            {
                props.PayloadCompressionLevel = p.PayloadCompressionLevel;
            }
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
        }

        /// <summary>
        /// Leaves the broker; the session's Down event marks the client down.
        /// </summary>
        public void Disconnect()
        {
            m_session.Disconnect();
        }

        /// <summary>
        /// Releases the session; a disposed session raises no more events, so the client is down.
        /// </summary>
        public void Dispose()
        {
            m_session.Dispose();
            m_state = ClientStateType.Down;
        }

        private void OnSessionEvent(object sender, SessionEventArgs args)
        {
            switch (args.Event)
            {
                case SessionEvent.Up:
                case SessionEvent.Reconnected:
                    m_state = ClientStateType.Connected;
                    break;
                case SessionEvent.Reconnecting:
                    m_state = ClientStateType.Reconnecting;
                    break;
                case SessionEvent.Down:
                    m_state = ClientStateType.Down;
                    break;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug("CLIENT {0}: session event {1} ({2} {3})", IdStr, args.Event, args.ResponseCode, args.Info);
            }
        }

        private void OnMessage(object sender, MessageEventArgs args)
        {
            throw NotYet(9);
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

        private static NotSupportedException NotYet(int issue, [CallerMemberName] string member = "")
        {
            return new NotSupportedException("CscsmpClient." + member + " comes with issue " + issue);
        }

        #region Members of later issues
        /// <summary>Settings of the transmit statistics (tool data wanted or not).</summary>
        public StatsProperties TxStatsProps
        {
            set { throw NotYet(9); }
        }

        /// <summary>Set when an asynchronous publish error was reported.</summary>
        public bool AsyncExceptionOccured
        {
            get { throw NotYet(9); }
            set { throw NotYet(9); }
        }

        /// <summary>Set when the session reconnected after a replication failover.</summary>
        public bool ReplicationReconnecting
        {
            get { throw NotYet(10); }
            set { throw NotYet(10); }
        }

        /// <summary>Id of the last published message the broker acknowledged.</summary>
        public long LastAckedMsgId
        {
            get { throw NotYet(10); }
        }

        /// <summary>The last error response received.</summary>
        public SDKErrorInfo LastErrorResponse
        {
            get { throw NotYet(11); }
            set { throw NotYet(11); }
        }

        /// <summary>Forgets the last error response.</summary>
        public void ClearLastErrorResponse()
        {
            throw NotYet(11);
        }

        /// <summary>Clears the receive statistics.</summary>
        public void ResetStats()
        {
            throw NotYet(9);
        }

        /// <summary>Starts delivery of received messages.</summary>
        public void StartData()
        {
            throw NotYet(9);
        }

        /// <summary>Stops delivery of received messages.</summary>
        public void StopData()
        {
            throw NotYet(9);
        }

        /// <summary>Adds or removes topic or XPath subscriptions, on behalf of clientName when given.</summary>
        public void SubscriptionUpdate(List<string> subscriptions, bool isAdding, string clientName, SubscriptionType subscriptionType)
        {
            throw NotYet(9);
        }

        /// <summary>Applies the publish settings to the producer's message.</summary>
        public void UpdatePublishProps(PublishProperties publishProps, int producerIdx, string transactedSessionName)
        {
            throw NotYet(9);
        }

        /// <summary>Resets the producer's reusable message.</summary>
        public void ResetMsg(int producerIdx)
        {
            throw NotYet(9);
        }

        /// <summary>Writes the tool data (ids, latency stamp, transaction position) into the message.</summary>
        public void UpdateToolData(MsgProperties msg, long msgId, long sendTicks, long txId, int txMsgIdx, int txSize)
        {
            throw NotYet(9);
        }

        /// <summary>Builds and sends one message.</summary>
        public void PublishMsg(MsgProperties msg, int producerIdx)
        {
            throw NotYet(9);
        }

        /// <summary>Sends the messages in one call.</summary>
        public void publishSendMultiple(List<MsgProperties> msgs, int producerIdx)
        {
            throw NotYet(9);
        }

        /// <summary>Binds or unbinds flows on durable topic endpoints.</summary>
        public void TopicUpdate(List<string> dteList, List<string> topicList, List<string> selectorList, bool isAdding, bool unsubscribe,
            bool noLocal, bool wantActiveFlowIndication, string transactedSessionName, int flowReconnectAttempts, int flowReconnectIntervalInMsecs,
            bool wantReplay, string wantReplayFromDate, string wantReplayFromMsgId, List<string> settlementPatterns, List<string> requiredSettlements)
        {
            throw NotYet(10);
        }

        /// <summary>Binds or unbinds flows on queues.</summary>
        public void QueueUpdate(List<string> queueList, List<string> selectorList, bool isAdding, bool noLocal, bool wantActiveFlowIndication,
            string transactedSessionName, int flowReconnectAttempts, int flowReconnectIntervalInMsecs, bool wantReplay, string wantReplayFromDate,
            string wantReplayFromMsgId, List<string> settlementPatterns, List<string> requiredSettlements)
        {
            throw NotYet(10);
        }

        /// <summary>Creates and binds temporary topic endpoints or queues; returns their names.</summary>
        public List<string> TempEndpointUpdate(bool isTopic, int numEndpoints, List<string> topicsList, List<string> selectorsList, int maxMsgSize,
            int quota, EndpointPermission? permission, int respectTTL, bool noLocal, bool wantActiveFlowIndication,
            EndpointDiscardBehavior? discardNotifySender, int maxMsgRedelivery, string transactedSessionName, int flowReconnectAttempts,
            int flowReconnectIntervalInMsecs, bool wantReplay, string wantReplayFromDate, string wantReplayFromMsgId,
            List<string> settlementPatterns, List<string> requiredSettlements)
        {
            throw NotYet(10);
        }

        /// <summary>Provisions or removes durable queues or topic endpoints.</summary>
        public void EndpointProvisioning(List<string> endpointList, bool isTopic, bool isAdding, EndpointAccessType? accessType, int maxMsgSize,
            int quota, EndpointPermission? permission, int respectTTL, EndpointDiscardBehavior? discardNotifySender, int maxMsgRedelivery)
        {
            throw NotYet(10);
        }

        /// <summary>Adds or removes topic subscriptions on a queue.</summary>
        public void MapTopics(string queueName, List<string> topicsList, bool isAdding)
        {
            throw NotYet(10);
        }

        /// <summary>Unbinds and removes the client's temporary endpoints.</summary>
        public void UnbindAllTempEndpoints()
        {
            throw NotYet(10);
        }

        /// <summary>Up/down and active-flow state of the flow on an endpoint.</summary>
        public FlowStatus GetFlowStatus(string epName, EndpointType epType)
        {
            throw NotYet(10);
        }

        /// <summary>Opens a transacted session; returns its name.</summary>
        public string OpenTransactedSession(long transactionSize, int rollbackInterval, int transactionIdleTime)
        {
            throw NotYet(11);
        }

        /// <summary>Commits or rolls back a transacted session.</summary>
        public void CommitTransaction(string sessionName, bool wantRollback)
        {
            throw NotYet(11);
        }

        /// <summary>Commits or rolls back the producer's transacted session.</summary>
        public void CommitTransactionOnCurrPub(int producerIdx, bool wantRollback)
        {
            throw NotYet(11);
        }

        /// <summary>Closes a transacted session.</summary>
        public void CloseTransactedSession(string sessionName)
        {
            throw NotYet(11);
        }

        /// <summary>Closes every transacted session of the client.</summary>
        public void CloseAllTransactedSessions()
        {
            throw NotYet(11);
        }

        /// <summary>Creates a browser on a queue.</summary>
        public IBrowser CreateBrowser(string queueName, BrowserProperties browserProps)
        {
            throw NotYet(11);
        }

        /// <summary>Counts a browsed message like a received one.</summary>
        public void HandleBrowsedMessage(IMessage message)
        {
            throw NotYet(11);
        }

        /// <summary>Sends a cache request on the topics.</summary>
        public void CacheRequest(List<string> topicList, bool subscribe, CacheLiveDataAction liveDataAction, bool waitForConfirm, long minSeq, long maxSeq)
        {
            throw NotYet(12);
        }

        /// <summary>Cancels outstanding cache requests.</summary>
        public void CancelCacheRequests()
        {
            throw NotYet(12);
        }

        /// <summary>Forgets the subscriptions the client remembers.</summary>
        public void ClearSubscriptionMemory()
        {
            throw NotYet(12);
        }

        /// <summary>Sends a request and waits for the reply text.</summary>
        public string RequestReply(string topic, string request)
        {
            throw NotYet(12);
        }

        /// <summary>The session's client name.</summary>
        public string GetClientName()
        {
            throw NotYet(12);
        }

        /// <summary>Renames the session.</summary>
        public void SetClientName(string name)
        {
            throw NotYet(12);
        }

        /// <summary>Sets new OAuth tokens for the next reconnect.</summary>
        public void UpdateAuthOnReconnect(string accessToken, string idToken)
        {
            throw NotYet(12);
        }

        /// <summary>Details of the last received message.</summary>
        public LastMessageDetails GetLastMessageDetails()
        {
            throw NotYet(12);
        }

        /// <summary>Details of the last numMsgs received messages.</summary>
        public List<LastMessageDetails> GetLastMessagesDetail(int numMsgs)
        {
            throw NotYet(12);
        }
        #endregion
    }
}

// Stand-in for the messaging API's contexts and sessions. A session "connects" to the process-wide
// in-process broker whatever host its settings name; nothing crosses a network, so two processes
// never see each other's messages. Each session calls its handlers on its own dispatcher thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using BrarariaSystems.Solclient.Messaging.Cache;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Features the broker offers, read with <see cref="ISession.GetCapability"/>.
    /// </summary>
    public enum CapabilityType
    {
        PUB_GUARANTEED,
        SUB_FLOW_GUARANTEED,
        TEMP_ENDPOINT,
        JNDI,
        COMPRESSION,
        SUPPORTS_XPE_SUBSCRIPTIONS
    }

    /// <summary>
    /// What a session event reports.
    /// </summary>
    public enum SessionEvent
    {
        /// <summary>The session connected.</summary>
        Up,

        /// <summary>The session went down; ResponseCode 0 when the application disconnected it.</summary>
        Down,

        /// <summary>The session lost its connection and is trying again.</summary>
        Reconnecting,

        /// <summary>The session connected again after Reconnecting.</summary>
        Reconnected,

        /// <summary>The broker took a guaranteed message; CorrelationKey is the message's.</summary>
        Acknowledgement,

        /// <summary>The broker refused a guaranteed message (ResponseCode and Info say why);
        /// CorrelationKey is the message's.</summary>
        RejectedMessageError
    }

    /// <summary>
    /// Indexes of a session's receive counters for <see cref="ISession.GetRxStat"/>. The numbers are
    /// fixed; gaps belong to counters the stand-in does not keep.
    /// </summary>
    public enum SessionRxStat
    {
        /// <summary>Cache answers that arrived after their request had ended.</summary>
        CacheResponsesDiscarded = 22,

        /// <summary>Messages settled <see cref="MessageOutcome.Accepted"/>; the next two follow
        /// the order of <see cref="MessageOutcome"/>.</summary>
        SettledAccepted = 37,

        /// <summary>Messages settled <see cref="MessageOutcome.Failed"/>.</summary>
        SettledFailed = 38,

        /// <summary>Messages settled <see cref="MessageOutcome.Rejected"/>.</summary>
        SettledRejected = 39
    }

    /// <summary>
    /// Indexes of a session's transmit counters for <see cref="ISession.GetTxStat"/>. The numbers are
    /// fixed; gaps belong to counters the stand-in does not keep.
    /// </summary>
    public enum SessionTxStat
    {
        /// <summary>Messages sent, every delivery mode.</summary>
        TotalMessages = 2
    }

    /// <summary>
    /// How a session authenticates; stored only, the in-process broker admits every client.
    /// </summary>
    public enum AuthenticationScheme
    {
        Basic,
        ClientCertificate,
        GssKrb,
        OAuth2
    }

    /// <summary>
    /// Settings of a session. Apart from the client name, no-local and timestamp generation they are kept
    /// for the application to read back: the in-process broker needs no address, login or TLS.
    /// </summary>
    public class SessionProperties
    {
        /// <summary>Broker host; any value reaches the in-process broker.</summary>
        public string Host { get; set; }

        /// <summary>Message VPN.</summary>
        public string VPNName { get; set; }

        /// <summary>Login user name.</summary>
        public string UserName { get; set; }

        /// <summary>Login password.</summary>
        public string Password { get; set; }

        /// <summary>Client name, unique in the process; a name is generated when null or empty.</summary>
        public string ClientName { get; set; }

        /// <summary>Client description.</summary>
        public string ClientDescription { get; set; }

        /// <summary>Reconnect attempts after a lost connection (-1: forever).</summary>
        public int ReconnectRetries { get; set; }

        /// <summary>Wait between reconnect attempts.</summary>
        public int ReconnectRetriesWaitInMsecs { get; set; } = 3000;

        /// <summary>Keep-alive interval.</summary>
        public int KeepAliveIntervalInMsecs { get; set; } = 3000;

        /// <summary>Missed keep-alives before the connection counts as lost.</summary>
        public int KeepAliveIntervalsLimit { get; set; } = 3;

        /// <summary>Connection compression level, 0 (off) to 9.</summary>
        public int CompressionLevel { get; set; }

        /// <summary>Payload compression level, 0 (off) to 9.</summary>
        public int PayloadCompressionLevel { get; set; }

        /// <summary>Whether the broker's certificate is checked.</summary>
        public bool SslValidateCertificate { get; set; } = true;

        /// <summary>Whether the certificate dates are checked.</summary>
        public bool SslValidateCertificateDate { get; set; } = true;

        /// <summary>Whether the certificate must name the host.</summary>
        public bool SslValidateCertificateHostname { get; set; } = true;

        /// <summary>Comma-separated TLS protocols not to use.</summary>
        public string SslExcludedProtocols { get; set; }

        /// <summary>Comma-separated cipher suites.</summary>
        public string SslCipherSuites { get; set; }

        /// <summary>Folder of trusted certificates.</summary>
        public string SslTrustStoreDir { get; set; }

        /// <summary>Trusted certificates given as objects.</summary>
        public X509Certificate2Collection SslTrustStore { get; set; }

        /// <summary>Comma-separated trusted common names.</summary>
        public string SslTrustedCommonNameList { get; set; }

        /// <summary>Client certificate file.</summary>
        public string SslClientCertificateFile { get; set; }

        /// <summary>Client private key file.</summary>
        public string SslClientPrivateKeyFile { get; set; }

        /// <summary>Password of the client private key file.</summary>
        public string SslClientPrivateKeyFilePassword { get; set; }

        /// <summary>Protocol to drop to after the TLS login (e.g. "PLAIN_TEXT").</summary>
        public string SslConnectionDowngradeTo { get; set; }

        /// <summary>How the session authenticates.</summary>
        public AuthenticationScheme AuthenticationScheme { get; set; }

        /// <summary>OAuth 2 access token.</summary>
        public string OAuth2AccessToken { get; set; }

        /// <summary>OAuth 2 issuer identifier.</summary>
        public string OAuth2IssuerIdentifier { get; set; }

        /// <summary>OpenID Connect ID token.</summary>
        public string OidcIdToken { get; set; }

        /// <summary>Stamp SenderTimestamp on sent messages that lack one.</summary>
        public bool GenerateSendTimestamps { get; set; }

        /// <summary>The session's own messages are not delivered to its topic subscriptions.</summary>
        public bool NoLocal { get; set; }
    }

    /// <summary>
    /// A message handed to a session's message handler; the handler owns it and disposes it.
    /// </summary>
    public sealed class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(IMessage message)
        {
            Message = message;
        }

        /// <summary>The received message.</summary>
        public IMessage Message { get; }
    }

    /// <summary>
    /// A session event.
    /// </summary>
    public sealed class SessionEventArgs : EventArgs
    {
        internal SessionEventArgs(SessionEvent sessionEvent, int responseCode, string info, object correlationKey)
        {
            Event = sessionEvent;
            ResponseCode = responseCode;
            Info = info;
            CorrelationKey = correlationKey;
        }

        /// <summary>What happened.</summary>
        public SessionEvent Event { get; }

        /// <summary>The broker's HTTP-style status, 0 when none applies.</summary>
        public int ResponseCode { get; }

        /// <summary>Readable detail.</summary>
        public string Info { get; }

        /// <summary>The key the application gave with the call the event answers, or null.</summary>
        public object CorrelationKey { get; }
    }

    /// <summary>
    /// A context: a group of sessions. Disposing it disposes them.
    /// </summary>
    public interface IContext : IDisposable
    {
        /// <summary>
        /// Creates an unconnected session. Both handlers are called on the session's own dispatcher
        /// thread, one call at a time, in the order the events happened.
        /// </summary>
        ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> sessionEventHandler);
    }

    /// <summary>
    /// A client's connection to the broker.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>The client name, unique among connected sessions of the process.</summary>
        string ClientName { get; }

        /// <summary>
        /// Renames the connected session; its inbox for replies follows the name.
        /// </summary>
        /// <exception cref="OperationErrorException">Not connected, or another connected session has the name.</exception>
        void ModifyClientName(string clientName);

        /// <summary>
        /// Replaces the OAuth 2 access token and OpenID Connect ID token the session logs in with
        /// when it next connects.
        /// </summary>
        void UpdateOAuth2Tokens(string accessToken, string oidcIdToken);

        /// <summary>
        /// Connects to the in-process broker and raises Up; does nothing when connected.
        /// </summary>
        /// <exception cref="OperationErrorException">Another connected session has the same client name.</exception>
        void Connect();

        /// <summary>
        /// Leaves the broker and raises Down; does nothing when not connected.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// The broker's value for a capability (a bool for every <see cref="CapabilityType"/>).
        /// </summary>
        object GetCapability(CapabilityType capability);

        /// <summary>A receive counter, indexed by <see cref="SessionRxStat"/>.</summary>
        long GetRxStat(int index);

        /// <summary>A transmit counter, indexed by <see cref="SessionTxStat"/>.</summary>
        long GetTxStat(int index);

        /// <summary>
        /// Adds a topic subscription (wildcards allowed, see the README) for this session, or for the
        /// connected session named <paramref name="clientName"/>. Adding one the session has is a
        /// no-op. Returns the subscription's consumer id, unique within its session.
        /// </summary>
        /// <exception cref="OperationErrorException">Not connected, or no connected client has that name.</exception>
        long Subscribe(ITopic topic, string clientName = null);

        /// <summary>
        /// Removes a topic subscription of this session or of the named client; no-op when absent.
        /// </summary>
        void Unsubscribe(ITopic topic, string clientName = null);

        /// <summary>
        /// Adds an XPE subscription: an XPath expression matching messages, on any topic, whose XML
        /// content it selects nodes in or evaluates true on. Returns its consumer id.
        /// </summary>
        /// <exception cref="OperationErrorException">Not connected, unknown client name, or the expression is not XPath.</exception>
        long SubscribeXpe(string expression, string clientName = null);

        /// <summary>
        /// Removes an XPE subscription; no-op when absent.
        /// </summary>
        void UnsubscribeXpe(string expression, string clientName = null);

        /// <summary>
        /// Sends a copy of the message (the caller keeps and may reuse it) to every session with a
        /// matching subscription, each receiving its own copy once however many of its subscriptions
        /// match. Sessions with no-local set do not receive their own messages.
        /// </summary>
        /// <exception cref="OperationErrorException">Not connected, or the message has no destination.</exception>
        void Send(IMessage message);

        /// <summary>
        /// Sends the messages in order, as <see cref="Send"/> does; none is sent when one has no
        /// destination.
        /// </summary>
        void SendMultiple(IMessage[] messages);

        /// <summary>
        /// Creates a durable queue or topic endpoint owned by this client.
        /// </summary>
        /// <exception cref="OperationErrorException">EndpointAlreadyExists when one of that kind and name exists.</exception>
        void Provision(IEndpoint endpoint, EndpointProperties properties);

        /// <summary>
        /// Deletes an endpoint with its messages; its flows get a Down event.
        /// </summary>
        /// <exception cref="OperationErrorException">UnknownEndpoint, or PermissionNotAllowed for a non-owner below Delete.</exception>
        void Deprovision(IEndpoint endpoint);

        /// <summary>
        /// Creates a temporary queue owned by this session (null properties: defaults); it is
        /// deleted when a flow bound to it is disposed or the session disconnects. Any session may
        /// send to it by name.
        /// </summary>
        IQueue CreateTemporaryQueue(EndpointProperties properties = null);

        /// <summary>
        /// Creates a temporary topic endpoint owned by this session, deleted as a temporary queue is.
        /// </summary>
        ITopicEndpoint CreateTemporaryTopicEndpoint(EndpointProperties properties = null);

        /// <summary>
        /// Adds a topic subscription (wildcards allowed) to a queue: guaranteed messages sent to
        /// matching topics are spooled to it. Adding one it has is a no-op.
        /// </summary>
        /// <exception cref="OperationErrorException">UnknownEndpoint, or PermissionNotAllowed for a non-owner below ModifyTopic.</exception>
        void Subscribe(IQueue queue, ITopic topic);

        /// <summary>
        /// Removes a topic subscription from a queue; no-op when absent.
        /// </summary>
        void Unsubscribe(IQueue queue, ITopic topic);

        /// <summary>
        /// Removes a topic endpoint's topic and the messages it keeps.
        /// </summary>
        /// <exception cref="OperationErrorException">UnknownEndpoint, or ParamConflict while a flow is bound.</exception>
        void Unsubscribe(ITopicEndpoint endpoint);

        /// <summary>
        /// Binds a consumer flow to a queue (topic null) or topic endpoint (topic required: binding
        /// with another topic or selector than before empties the endpoint). The flow starts
        /// delivering at once; it raises Up, then Active or Inactive when it asked for active flow
        /// indication.
        /// </summary>
        /// <exception cref="OperationErrorException">UnknownEndpoint, PermissionNotAllowed (below Consume), InvalidSelector, ReplayStartNotFound, ParamNullIllegal, ParamConflict.</exception>
        IFlow CreateFlow(FlowProperties properties, IEndpoint endpoint, ITopic topic, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler);

        /// <summary>
        /// Opens a transacted session on this session (null properties: defaults); it closes, rolling
        /// back, when this session disconnects.
        /// </summary>
        ITransactedSession CreateTransactedSession(TransactedSessionProperties properties);

        /// <summary>
        /// A cache session asking the cache named in the properties; the completion handler runs on
        /// this session's dispatcher thread.
        /// </summary>
        ICacheSession CreateCacheSession(CacheSessionProperties properties, EventHandler<CacheRequestEventArgs> completionHandler);

        /// <summary>
        /// Sends a copy of the request with ReplyTo set to this session's inbox ("#P2P/inbox/" and the
        /// client name) and a generated CorrelationId, and waits for the reply carrying that
        /// correlation id. The reply is not passed to the message handler; the caller disposes it.
        /// </summary>
        /// <exception cref="OperationErrorException">Timeout when no reply arrives in time; as Send.</exception>
        IMessage SendRequest(IMessage request, int timeoutMs);

        /// <summary>
        /// Sends a copy of the reply to the request's ReplyTo with the request's CorrelationId.
        /// </summary>
        /// <exception cref="OperationErrorException">ParamNullIllegal when the request has no ReplyTo; as Send.</exception>
        void SendReply(IMessage request, IMessage reply);

        /// <summary>
        /// A browser over a queue's messages (null properties: defaults).
        /// </summary>
        /// <exception cref="OperationErrorException">UnknownEndpoint, PermissionNotAllowed (a non-owner below ReadOnly), InvalidSelector.</exception>
        IBrowser CreateBrowser(IQueue queue, BrowserProperties properties);
    }

    internal sealed class ContextImpl : IContext
    {
        private readonly object sync = new object();
        private readonly List<SessionImpl> sessions = new List<SessionImpl>();
        private bool disposed;

        internal ContextImpl(Broker broker)
        {
            Broker = broker;
        }

        internal Broker Broker { get; }

        public ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> sessionEventHandler)
        {
            lock (sync)
            {
                ObjectDisposedException.ThrowIf(disposed, this);
                SessionImpl session = new SessionImpl(this, properties, messageHandler, sessionEventHandler);
                sessions.Add(session);
                return session;
            }
        }

        internal void Forget(SessionImpl session)
        {
            lock (sync)
            {
                sessions.Remove(session);
            }
        }

        public void Dispose()
        {
            SessionImpl[] toDispose;
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                toDispose = sessions.ToArray();
            }
            foreach (SessionImpl session in toDispose)
            {
                session.Dispose();
            }
            Broker.Forget(this);
        }
    }

    internal sealed class SessionImpl : ISession
    {
        // Direct messages queued for the handler beyond this are dropped, as a broker drops them for
        // a consumer that does not keep up; the next one delivered carries a discard indication.
        private const int MaxBacklog = 100_000;

        private static long generatedNames;

        private readonly object sync = new object();
        private readonly ContextImpl context;
        private readonly SessionProperties properties;
        private readonly EventHandler<MessageEventArgs> messageHandler;
        private readonly EventHandler<SessionEventArgs> sessionEventHandler;
        private readonly Dispatcher dispatcher;
        private volatile bool connected;
        private bool disposed;
        private long consumerIds;
        private long requestIds;
        private int discardPending;
        private readonly long[] txStats = new long[StatCount<SessionTxStat>()];
        private readonly ConcurrentDictionary<string, TaskCompletionSource<MessageImpl>> pendingReplies = new ConcurrentDictionary<string, TaskCompletionSource<MessageImpl>>();

        internal SessionImpl(ContextImpl context, SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> sessionEventHandler)
        {
            this.context = context;
            this.properties = properties;
            this.messageHandler = messageHandler;
            this.sessionEventHandler = sessionEventHandler;
            ClientName = string.IsNullOrEmpty(properties.ClientName)
                ? $"{Environment.MachineName}/{Environment.ProcessId}/#{Interlocked.Increment(ref generatedNames):D8}"
                : properties.ClientName;
            dispatcher = new Dispatcher(ClientName);
            ReplyToTopic = new TopicImpl("#P2P/inbox/" + ClientName);
        }

        public string ClientName { get; private set; }

        /// <summary>This session's inbox: where replies to its requests go.</summary>
        internal ITopic ReplyToTopic { get; private set; }

        internal bool NoLocal => properties.NoLocal;

        internal bool IsConnected => connected;

        /// <summary>Outstanding cache requests of this session's cache sessions, by cache session and request id.</summary>
        internal ConcurrentDictionary<(CacheSessionImpl Owner, long Id), CacheRequest> CacheRequests { get; } = new ConcurrentDictionary<(CacheSessionImpl, long), CacheRequest>();

        /// <summary>Counters indexed by <see cref="SessionRxStat"/>; update with Interlocked.</summary>
        internal long[] RxStats { get; } = new long[StatCount<SessionRxStat>()];

        public void Connect()
        {
            lock (sync)
            {
                ObjectDisposedException.ThrowIf(disposed, this);
                if (connected)
                {
                    return;
                }
                context.Broker.Register(this);
                connected = true;
                // Posted under the lock so that Up and Down reach the handler in the order they happened.
                Raise(SessionEvent.Up, 200, "OK");
            }
            ContextFactory.Instance.Log(SolLogLevel.Info, $"session {ClientName} up (host '{properties.Host}' is the in-process broker)");
        }

        public void Disconnect()
        {
            lock (sync)
            {
                if (!connected)
                {
                    return;
                }
                context.Broker.Unregister(this);
                connected = false;
                Raise(SessionEvent.Down, 0, "disconnected by the application");
            }
            ContextFactory.Instance.Log(SolLogLevel.Info, $"session {ClientName} down");
        }

        public void ModifyClientName(string clientName)
        {
            lock (sync)
            {
                ThrowIfDown();
                context.Broker.Rename(this, clientName);
                ClientName = clientName;
                ReplyToTopic = new TopicImpl("#P2P/inbox/" + clientName);
            }
        }

        public void UpdateOAuth2Tokens(string accessToken, string oidcIdToken)
        {
            properties.OAuth2AccessToken = accessToken;
            properties.OidcIdToken = oidcIdToken;
        }

        public object GetCapability(CapabilityType capability)
        {
            return Broker.Capabilities[capability];
        }

        public long GetRxStat(int index)
        {
            return Interlocked.Read(ref RxStats[index]);
        }

        public long GetTxStat(int index)
        {
            return Interlocked.Read(ref txStats[index]);
        }

        public long Subscribe(ITopic topic, string clientName = null)
        {
            return context.Broker.Subscribe(this, topic.Name, false, clientName);
        }

        public void Unsubscribe(ITopic topic, string clientName = null)
        {
            context.Broker.Unsubscribe(this, topic.Name, false, clientName);
        }

        public long SubscribeXpe(string expression, string clientName = null)
        {
            return context.Broker.Subscribe(this, expression, true, clientName);
        }

        public void UnsubscribeXpe(string expression, string clientName = null)
        {
            context.Broker.Unsubscribe(this, expression, true, clientName);
        }

        public void Send(IMessage message)
        {
            ThrowIfDown();
            Publish(Prepare(message), message.CorrelationKey);
        }

        public void SendMultiple(IMessage[] messages)
        {
            ThrowIfDown();
            MessageImpl[] prepared = messages.Select(m => Prepare(m)).ToArray();
            for (int i = 0; i < prepared.Length; i++)
            {
                Publish(prepared[i], messages[i].CorrelationKey);
            }
        }

        public void Provision(IEndpoint endpoint, EndpointProperties properties)
        {
            context.Broker.Provision(this, endpoint, properties, false);
        }

        public void Deprovision(IEndpoint endpoint)
        {
            context.Broker.Deprovision(this, endpoint);
        }

        public IQueue CreateTemporaryQueue(EndpointProperties properties = null)
        {
            IQueue queue = new QueueImpl(QueueImpl.TemporaryNamePrefix + TemporaryName());
            context.Broker.Provision(this, queue, properties, true);
            return queue;
        }

        public ITopicEndpoint CreateTemporaryTopicEndpoint(EndpointProperties properties = null)
        {
            ITopicEndpoint endpoint = new TopicEndpointImpl(TopicEndpointImpl.TemporaryNamePrefix + TemporaryName());
            context.Broker.Provision(this, endpoint, properties, true);
            return endpoint;
        }

        public void Subscribe(IQueue queue, ITopic topic)
        {
            context.Broker.MapTopic(this, queue, topic, true);
        }

        public void Unsubscribe(IQueue queue, ITopic topic)
        {
            context.Broker.MapTopic(this, queue, topic, false);
        }

        public void Unsubscribe(ITopicEndpoint endpoint)
        {
            context.Broker.UnsubscribeEndpoint(this, endpoint);
        }

        public IFlow CreateFlow(FlowProperties properties, IEndpoint endpoint, ITopic topic, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler)
        {
            return context.Broker.CreateFlow(this, properties, endpoint, topic, messageHandler, flowEventHandler);
        }

        public ITransactedSession CreateTransactedSession(TransactedSessionProperties properties)
        {
            return context.Broker.CreateTransaction(this, properties);
        }

        public IBrowser CreateBrowser(IQueue queue, BrowserProperties properties)
        {
            return context.Broker.CreateBrowser(this, queue, properties ?? new BrowserProperties());
        }

        public ICacheSession CreateCacheSession(CacheSessionProperties properties, EventHandler<CacheRequestEventArgs> completionHandler)
        {
            return new CacheSessionImpl(this, properties, context.Broker.Cache(properties.CacheName, properties.MaxMessagesPerTopic), completionHandler);
        }

        public IMessage SendRequest(IMessage request, int timeoutMs)
        {
            ThrowIfDown();
            Subscribe(ReplyToTopic);
            MessageImpl prepared = Prepare(request);
            prepared.ReplyTo = ReplyToTopic;
            string id = "#REQ" + Interlocked.Increment(ref requestIds);
            prepared.CorrelationId = id;
            TaskCompletionSource<MessageImpl> reply = new TaskCompletionSource<MessageImpl>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingReplies[id] = reply;
            try
            {
                Publish(prepared, request.CorrelationKey);
            }
            catch
            {
                pendingReplies.TryRemove(id, out _);
                throw;
            }
            // Once the reply's deliverer has taken the entry, the reply is being set: wait for it.
            if (reply.Task.Wait(timeoutMs) || !pendingReplies.TryRemove(id, out _))
            {
                return reply.Task.Result;
            }
            throw new OperationErrorException(SDKErrorSubCode.Timeout, 0, $"no reply to request {id} within {timeoutMs} ms");
        }

        public void SendReply(IMessage request, IMessage reply)
        {
            ThrowIfDown();
            if (request.ReplyTo == null)
            {
                throw new OperationErrorException(SDKErrorSubCode.ParamNullIllegal, 0, "the request has no reply-to destination");
            }
            MessageImpl prepared = Prepare(reply, request.ReplyTo);
            prepared.CorrelationId = request.CorrelationId;
            Publish(prepared, reply.CorrelationKey);
        }

        private string TemporaryName()
        {
            return ClientName + "/" + Guid.NewGuid().ToString("N");
        }

        internal long NextConsumerId()
        {
            return Interlocked.Increment(ref consumerIds);
        }

        internal void ThrowIfDown()
        {
            if (!connected)
            {
                throw new OperationErrorException(SDKErrorSubCode.SessionNotConnected, 0, "session " + ClientName + " is not connected");
            }
        }

        /// <summary>
        /// The broker's copy of a message being sent: no delivery state, stamped as the session
        /// properties ask.
        /// </summary>
        internal MessageImpl Prepare(IMessage message, IDestination destination = null)
        {
            destination ??= message.Destination;
            if (destination == null)
            {
                throw new OperationErrorException(SDKErrorSubCode.ParamNullIllegal, 0, "the message has no destination");
            }
            MessageImpl copy = ((MessageImpl)message).Copy(false);
            copy.Destination = destination;
            copy.Publisher = this;
            copy.CorrelationKey = null;
            copy.ConsumerIds = null;
            copy.DiscardIndication = copy.Redelivered = false;
            copy.DeliveryCount = 0;
            copy.ADMessageId = 0;
            copy.ReplicationGroupMessageId = null;
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (properties.GenerateSendTimestamps && copy.SenderTimestamp < 0)
            {
                copy.SenderTimestamp = now;
            }
            if (copy.TimeToLive > 0 && copy.Expiration == 0)
            {
                copy.Expiration = now + copy.TimeToLive;
            }
            return copy;
        }

        private void Publish(MessageImpl message, object correlationKey)
        {
            int status = context.Broker.Publish(message, out string info);
            CountSent();
            if (status != 0)
            {
                Raise(status == 200 ? SessionEvent.Acknowledgement : SessionEvent.RejectedMessageError, status, info, correlationKey);
            }
        }

        /// <summary>
        /// Hands the session a copy of a message matching its subscriptions, unless its backlog is
        /// full.
        /// </summary>
        internal void DeliverDirect(MessageImpl routed, List<long> consumerIdList)
        {
            if (routed.CorrelationId != null && routed.Destination.Equals(ReplyToTopic) && pendingReplies.TryRemove(routed.CorrelationId, out TaskCompletionSource<MessageImpl> waiting))
            {
                waiting.SetResult(routed.Copy(true));
                return;
            }
            if (dispatcher.Backlog >= MaxBacklog)
            {
                Volatile.Write(ref discardPending, 1);
                return;
            }
            MessageImpl copy = routed.Copy(true);
            copy.ConsumerIds = consumerIdList;
            copy.DiscardIndication = Interlocked.Exchange(ref discardPending, 0) == 1;
            // Enumerating the dictionary itself takes no snapshot, which matters on this path.
            if (CacheRequests.IsEmpty || !CacheRequests.Any(entry => entry.Value.TakeLive(copy)))
            {
                DeliverToHandler(copy);
            }
        }

        internal void DeliverToHandler(MessageImpl copy)
        {
            Deliver(copy, messageHandler, null);
        }

        /// <summary>
        /// Queues the handler call for a message handed to this session, after every event and
        /// message queued before it, then <paramref name="after"/> (on the dispatcher thread). A
        /// message the session can no longer take, or that <paramref name="handOver"/> (asked at the
        /// handler's turn) no longer wants handed over, is disposed.
        /// </summary>
        internal void Deliver(MessageImpl copy, EventHandler<MessageEventArgs> handler, Action after, Func<bool> handOver = null)
        {
            bool posted = Post(() =>
            {
                if (handOver != null && !handOver())
                {
                    copy.Dispose();
                    return;
                }
                handler(this, new MessageEventArgs(copy));
                after?.Invoke();
            });
            if (!posted)
            {
                copy.Dispose();
            }
        }

        /// <summary>
        /// Counts a message sent, by a send or a transacted send.
        /// </summary>
        internal void CountSent()
        {
            Interlocked.Increment(ref txStats[(int)SessionTxStat.TotalMessages]);
        }

        /// <summary>
        /// Queues work for the session's dispatcher thread; false once the session is disposed.
        /// </summary>
        internal bool Post(Action action)
        {
            return dispatcher.Post(action);
        }

        private void Raise(SessionEvent sessionEvent, int responseCode, string info, object correlationKey = null)
        {
            SessionEventArgs args = new SessionEventArgs(sessionEvent, responseCode, info, correlationKey);
            Post(() => sessionEventHandler?.Invoke(this, args));
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                // A disposed session raises no more events; only those already queued are delivered.
                if (connected)
                {
                    context.Broker.Unregister(this);
                    connected = false;
                }
            }
            dispatcher.Dispose();
            context.Forget(this);
        }

        private static int StatCount<T>()
            where T : struct, Enum
        {
            return Enum.GetValues<T>().Max(value => Convert.ToInt32(value)) + 1;
        }
    }
}

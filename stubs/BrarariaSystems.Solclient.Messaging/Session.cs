// Stand-in for the messaging API's contexts and sessions. A session "connects" to the process-wide
// in-process broker whatever host its settings name; nothing crosses a network, so two processes
// never see each other's messages. Each session calls its handlers on its own dispatcher thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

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
        Reconnected
    }

    /// <summary>
    /// Indexes of a session's receive counters for <see cref="ISession.GetRxStat"/>. The numbers are
    /// fixed; gaps belong to counters added later.
    /// </summary>
    public enum SessionRxStat
    {
        CacheResponsesDiscarded = 22,
        SettledAccepted = 37,
        SettledFailed = 38,
        SettledRejected = 39
    }

    /// <summary>
    /// Indexes of a session's transmit counters for <see cref="ISession.GetTxStat"/>. The numbers are
    /// fixed; gaps belong to counters added later.
    /// </summary>
    public enum SessionTxStat
    {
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
    /// Settings of a session. Apart from the client name and the generate options they are kept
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

        /// <summary>Stamp a per-session SequenceNumber on sent messages that lack one.</summary>
        public bool GenerateSequenceNumber { get; set; }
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
        private static long generatedNames;

        private readonly object sync = new object();
        private readonly ContextImpl context;
        private readonly SessionProperties properties;
        private readonly EventHandler<MessageEventArgs> messageHandler;
        private readonly EventHandler<SessionEventArgs> sessionEventHandler;
        private readonly Dispatcher dispatcher;
        private bool connected;
        private bool disposed;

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
        }

        public string ClientName { get; }

        /// <summary>Counters indexed by <see cref="SessionRxStat"/>; update with Interlocked.</summary>
        internal long[] RxStats { get; } = new long[StatCount<SessionRxStat>()];

        /// <summary>Counters indexed by <see cref="SessionTxStat"/>; update with Interlocked.</summary>
        internal long[] TxStats { get; } = new long[StatCount<SessionTxStat>()];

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
            return Interlocked.Read(ref TxStats[index]);
        }

        /// <summary>
        /// Hands a message the broker routed to this session to the message handler, after every
        /// event and message queued before it; false when the session is disposed.
        /// </summary>
        internal bool Deliver(IMessage message)
        {
            return dispatcher.Post(() => messageHandler?.Invoke(this, new MessageEventArgs(message)));
        }

        private void Raise(SessionEvent sessionEvent, int responseCode, string info)
        {
            SessionEventArgs args = new SessionEventArgs(sessionEvent, responseCode, info, null);
            dispatcher.Post(() => sessionEventHandler?.Invoke(this, args));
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

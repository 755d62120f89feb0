/*
 * Gathers the tool's settings from the command line and turns them into what the clients and
 * threads read. Each option is an attributed property. Most forward their value into one of four
 * settings objects that live as long as this instance; the per-client list options and a few
 * others stay here as raw values. Once parsing is done, postParsing must run: it derives the cache
 * request settings, the schema helpers and the per-client groups. The usage printers walk the same
 * attributes by reflection, section by section, and the longer listing reads each default from a
 * freshly built instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrarariaSystems.Solclient.Messaging.Cache;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes;
using Plossum.CommandLine;
using static BrarariaSystems.Solclient.Messaging.EndpointProperties;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config
{
    /// <summary>
    /// The tool's command-line options. Each option is a property carrying [CommandLineOption] with
    /// its name and meaning; most write straight into the settings objects the clients and threads
    /// take, so the usage text, the parser and the settings cannot drift apart.
    /// </summary>
    internal class CliOptions
    {
        /// <summary>
        /// Key in the -epl list: how far (ns) a rate-limited publisher may fall behind before it
        /// stops catching up.
        /// </summary>
        public const string BRARARIA_SDKPERF_MTR_CATCHUP_NS = "BRARARIA_SDKPERF_MTR_CATCHUP_NS";

        /// <summary>
        /// Each group name serves twice: it is the heading the usage listings print, and it is the
        /// GroupId key that Options compares by exact string match. Renaming a constant therefore
        /// renames its heading and keeps its options together under it.
        /// </summary>
        private const string HelpGroup = "Help and logging";
        private const string Clients = "Clients and sessions";
        private const string Security = "Security and authentication";
        private const string Publishing = "Publishing";
        private const string Receiving = "Receiving";
        private const string Guaranteed = "Guaranteed messaging and endpoints";
        private const string CacheGroup = "Cache";
        private const string Statistics = "Statistics and checks";
        private const string Tracing = "Trace propagation";
        private const string Registry = "Schema registry";
        /// <summary>
        /// Sets the order the usage sections print in. An option whose GroupId is absent from this
        /// array is still an attributed property like the rest, but neither PrintUsage nor
        /// PrintMoreUsage ever lists it, because both loop over this array only.
        /// </summary>
        private static readonly string[] Groups = { HelpGroup, Clients, Security, Publishing, Receiving, Guaranteed, CacheGroup, Statistics, Tracing, Registry };
        /// <summary>
        /// Instance members, public and non-public alike. Most option properties here are private
        /// or internal, and without NonPublic the reflection in Options would skip them. Static
        /// members, such as the constants above, are left out.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Per-client groups, one inner list per ';'-separated group, filled only by postParsing.
        /// Before then they are null, and ForClient turns null into a null result, so the
        /// GetClient… getters can be called at any time without throwing.
        /// </summary>
        private List<List<string>> m_xpeLists;
        private List<List<string>> m_topicLists;
        private List<List<string>> m_queueLists;
        private List<List<string>> m_dteLists;
        private List<List<string>> m_selectorLists;

        /// <summary>
        /// Sets the defaults that the settings classes leave unset.
        /// </summary>
        public CliOptions()
        {
            // Notice is the level used when -ll is absent; PrintMoreUsage shows it as the default
            // because it builds a new instance and reads this value back.
            SDKLogLevel = SolLogLevel.Notice;
            // Wait-for-confirm starts on, so -cwc only changes anything when given as -cwc=false,
            // the form the longer help text describes for flags that are on by default.
            CacheProperties.WaitForConfirm = true;
            // FlowThru is the live-data action a cache request uses when -cld is not given.
            CacheProperties.LiveDataAction = CacheLiveDataAction.FlowThru;
            // The chained assignment gives all four endpoint limits the value -1, which their
            // option texts describe as leaving the default in place. This is why the longer
            // listing shows -1 for -pems, -peq, -pert and -pemr, not 0.
            PEMaxMsgSize = PEQuota = PERespectTTL = PEMaxMsgRedelivery = -1;
            // The tool waits one second after publishing before disconnecting unless -ped sets
            // another count of seconds.
            PublishEndDelay = 1;
        }

        /// <summary>
        /// The four settings objects are created with this instance and never replaced, since the
        /// properties are get-only. Every forwarding option writes into these same objects, so a
        /// holder of one of them sees the parsed values once parsing is done, and postParsing adds
        /// the derived values to the same objects.
        /// </summary>
        internal ClientProperties ClientProperties { get; } = new ClientProperties();
        internal PublishProperties PublishProperties { get; } = new PublishProperties();
        internal StatsProperties StatsProperties { get; } = new StatsProperties();
        internal CacheProperties CacheProperties { get; } = new CacheProperties();

        #region Help and logging
        /// <summary>
        /// The four help and version flags are also checked in postParsing's catch: when any of
        /// them is set, a failure while building derived settings is ignored instead of ending the
        /// tool, so help can still be printed.
        /// </summary>
        [CommandLineOption("h", "print the option list", GroupId = HelpGroup)]
        internal bool Help { get; set; }
        [CommandLineOption("hm", "print the option list with value formats and defaults", GroupId = HelpGroup)]
        internal bool MoreHelp { get; set; }
        [CommandLineOption("he", "print example command lines", GroupId = HelpGroup)]
        internal bool ExamplesHelp { get; set; }
        [CommandLineOption("v", "print the versions of the tool and its libraries", GroupId = HelpGroup)]
        internal bool ShowVersion { get; set; }
        /// <summary>
        /// An auto-property held on this object itself, unlike most options, which forward into a
        /// settings object. Being an enum, its usage hint lists the level names that ValueHint
        /// reads from the enum type.
        /// </summary>
        [CommandLineOption("ll", "log level of the tool, the messaging API and the schema-registry libraries", GroupId = HelpGroup)]
        internal SolLogLevel SDKLogLevel { get; set; }
        /// <summary>
        /// Reading or writing this option reads or writes ClientProperties.Verbose directly; no
        /// second copy is kept here, so the two can never disagree.
        /// </summary>
        [CommandLineOption("vb", "print every client's settings and state with the results", GroupId = HelpGroup)]
        internal bool WantVerbose { get => ClientProperties.Verbose; set => ClientProperties.Verbose = value; }
        #endregion

        #region Clients and sessions
        /// <summary>
        /// Private is enough for the usage listings, which find properties through the NonPublic
        /// binding flag. The address itself is stored in ClientProperties.Host.
        /// </summary>
        [CommandLineOption("cip", "router address (host[:port]) the clients connect to", GroupId = Clients)]
        private string Host { get => ClientProperties.Host; set => ClientProperties.Host = value; }
        [CommandLineOption("cc", "number of clients", GroupId = Clients)]
        internal int ClientCount { get => ClientProperties.NumClients; set => ClientProperties.NumClients = value; }
        [CommandLineOption("ppc", "publishers per client", GroupId = Clients)]
        private int NumPubsPerClient { get => ClientProperties.NumPubsPerClient; set => ClientProperties.NumPubsPerClient = value; }
        /// <summary>
        /// One prefix serves both the generated client names and, when -cu is empty, the generated
        /// usernames.
        /// </summary>
        [CommandLineOption("cnp", "prefix of the generated client names and usernames", GroupId = Clients)]
        private string ClientNamePrefix { get => ClientProperties.ClientNamePrefix; set => ClientProperties.ClientNamePrefix = value; }
        /// <summary>
        /// Renaming happens after the session has connected under the name the API chose, so -cnp
        /// names only appear once each session is up.
        /// </summary>
        [CommandLineOption("ccn", "connect under an API-given name, then rename each session to its generated client name", GroupId = Clients)]
        private bool WantChangeClientName { get => ClientProperties.WantChangeClientName; set => ClientProperties.WantChangeClientName = value; }
        [CommandLineOption("cu", "username shared by all clients (empty: one generated per client)", GroupId = Clients)]
        private string Username { get => ClientProperties.Username; set => ClientProperties.Username = value; }
        [CommandLineOption("cp", "password", GroupId = Clients)]
        private string Password { get => ClientProperties.Password; set => ClientProperties.Password = value; }
        [CommandLineOption("vpn", "message VPN to log in to", GroupId = Clients)]
        private string Vpn { get => ClientProperties.Vpn; set => ClientProperties.Vpn = value; }
        [CommandLineOption("cd", "client description", GroupId = Clients)]
        private string Description { get => ClientProperties.Description; set => ClientProperties.Description = value; }
        [CommandLineOption("cpc", "one API context per client instead of one shared context", GroupId = Clients)]
        private bool WantContextPerClient { get => ClientProperties.WantContextPerClient; set => ClientProperties.WantContextPerClient = value; }
        [CommandLineOption("wcp", "work on a clone of the API and session properties", GroupId = Clients)]
        internal bool WantCloneProperties { get => ClientProperties.WantPropsClone; set => ClientProperties.WantPropsClone = value; }
        /// <summary>
        /// Retry count and wait (-rwt) work as a pair: for example, 3 retries with 1000 ms between
        /// them spend about three seconds waiting before -rfa decides what happens next.
        /// </summary>
        [CommandLineOption("rr", "session reconnect retries", GroupId = Clients)]
        private int ReconnectRetries { get => ClientProperties.ReconnectRetries; set => ClientProperties.ReconnectRetries = value; }
        [CommandLineOption("rwt", "wait between reconnect retries (ms)", GroupId = Clients)]
        private int ReconnectWaitTime { get => ClientProperties.ReconnectWaitTimeInMsecs; set => ClientProperties.ReconnectWaitTimeInMsecs = value; }
        [CommandLineOption("rfa", "what a session does when its reconnect retries run out", GroupId = Clients)]
        private string ReconnectFailAction { get => ClientProperties.ReconnectFailAction; set => ClientProperties.ReconnectFailAction = value; }
        [CommandLineOption("rpr", "after a replication failover reconnect, republish from the last acknowledged message", GroupId = Clients)]
        private bool WantReplicationReconnect { get => ClientProperties.WantReplicationReconnect; set => ClientProperties.WantReplicationReconnect = value; }
        /// <summary>
        /// Keep-alive interval and limit combine: with 1000 ms and a limit of 3, three missed
        /// keep-alives, about three seconds of silence, count as a lost connection; -1 turns
        /// keep-alives off.
        /// </summary>
        [CommandLineOption("kai", "keep-alive interval (ms, -1: none)", GroupId = Clients)]
        private int KeepAliveInterval { get => ClientProperties.KeepAliveIntervalInMsecs; set => ClientProperties.KeepAliveIntervalInMsecs = value; }
        [CommandLineOption("kal", "missed keep-alives before the connection counts as lost", GroupId = Clients)]
        private int KeepAliveLimit { get => ClientProperties.KeepAliveIntervalsLimit; set => ClientProperties.KeepAliveIntervalsLimit = value; }
        [CommandLineOption("nbc", "connect without blocking", GroupId = Clients)]
        private bool WantNonBlockingConnect { get => ClientProperties.WantNonBlockingConnect; set => ClientProperties.WantNonBlockingConnect = value; }
        /// <summary>
        /// The three buffer sizes use -1 to leave the API's own size in place, so only the ones
        /// given change anything.
        /// </summary>
        [CommandLineOption("sbs", "session buffer size (bytes, -1: default)", GroupId = Clients)]
        private int SessionBufferSize { get => ClientProperties.SessionBufferSizeInBytes; set => ClientProperties.SessionBufferSizeInBytes = value; }
        [CommandLineOption("sosb", "socket send buffer size (bytes, -1: default)", GroupId = Clients)]
        private int SocketSendBufferSize { get => ClientProperties.SocketSendBufferSizeInBytes; set => ClientProperties.SocketSendBufferSizeInBytes = value; }
        [CommandLineOption("sorb", "socket receive buffer size (bytes, -1: default)", GroupId = Clients)]
        private int SocketReceiveBufferSize { get => ClientProperties.SocketReceiveBufferSizeInBytes; set => ClientProperties.SocketReceiveBufferSizeInBytes = value; }
        [CommandLineOption("bwt", "blocking write timeout (ms, -1: default)", GroupId = Clients)]
        private int BlockingWriteTimeout { get => ClientProperties.BlockingWriteTimeoutInMsecs; set => ClientProperties.BlockingWriteTimeoutInMsecs = value; }
        [CommandLineOption("tnd", "TCP no-delay on the connection", GroupId = Clients)]
        private bool TcpNoDelay { get => ClientProperties.TcpNoDelay; set => ClientProperties.TcpNoDelay = value; }
        /// <summary>
        /// Two separate compression settings: this one compresses the whole connection, -pz
        /// compresses each payload. Each is -1 for none, so either can be used without the other.
        /// </summary>
        [CommandLineOption("z", "compression level of the connection (-1: none)", GroupId = Clients)]
        private int CompressionLevel { get => ClientProperties.CompressionLevel; set => ClientProperties.CompressionLevel = value; }
        [CommandLineOption("pz", "compression level of message payloads (-1: none)", GroupId = Clients)]
        private int PayloadCompressionLevel { get => ClientProperties.PayloadCompressionLevel; set => ClientProperties.PayloadCompressionLevel = value; }
        [CommandLineOption("ras", "re-add subscriptions after a reconnect", GroupId = Clients)]
        private bool WantReapplySubscriptions { get => ClientProperties.WantReapplySubscriptions; set => ClientProperties.WantReapplySubscriptions = value; }
        [CommandLineOption("wbs", "web transport: use the browser-style stack", GroupId = Clients)]
        private bool WebUseBrowserStack { get => ClientProperties.WebUseBrowserStack; set => ClientProperties.WebUseBrowserStack = value; }
        /// <summary>
        /// Stored in ClientProperties.StopOnError; it covers both publishing and cache requesting,
        /// as the option text says.
        /// </summary>
        [CommandLineOption("eel", "stop publishing or cache requesting when an asynchronous error is reported", GroupId = Clients)]
        private bool StopOnError { get => ClientProperties.StopOnError; set => ClientProperties.StopOnError = value; }
        /// <summary>
        /// The option text builds its example from the constant above, so the key shown in the help
        /// always matches that constant. The list is kept as given, key=value strings, in
        /// ClientProperties.ExtraPropsList; in the example 50000000 ns is 50 ms.
        /// </summary>
        [CommandLineOption("epl", "extra properties, key=value,... (e.g. " + BRARARIA_SDKPERF_MTR_CATCHUP_NS + "=50000000)", GroupId = Clients)]
        private string[] ExtraPropsList { get => ClientProperties.ExtraPropsList; set => ClientProperties.ExtraPropsList = value; }
        [CommandLineOption("pmd", "keep details of the last received messages", GroupId = Clients)]
        private bool WantPerMessageDetails { get => ClientProperties.WantPerMessageDetails; set => ClientProperties.WantPerMessageDetails = value; }
        /// <summary>
        /// The depth only matters together with -pmd, which turns on keeping the details in the
        /// first place.
        /// </summary>
        [CommandLineOption("lmd", "how many received messages -pmd keeps", GroupId = Clients)]
        private int LastMessageQueueDepth { get => ClientProperties.LastMessageQueueDepth; set => ClientProperties.LastMessageQueueDepth = value; }
        /// <summary>
        /// The three library paths are plain strings kept in ClientProperties.
        /// </summary>
        [CommandLineOption("gsslib", "GSS (Kerberos) library to load", GroupId = Clients)]
        internal string GssKerberosLib { get => ClientProperties.GssKerberosLib; set => ClientProperties.GssKerberosLib = value; }
        [CommandLineOption("ssllib", "TLS library to load", GroupId = Clients)]
        internal string SslLib { get => ClientProperties.SslLib; set => ClientProperties.SslLib = value; }
        [CommandLineOption("cryptolib", "crypto library to load", GroupId = Clients)]
        internal string CryptoLib { get => ClientProperties.CryptoLib; set => ClientProperties.CryptoLib = value; }
        #endregion

        #region Security and authentication
        /// <summary>
        /// The scheme is kept as a plain string; the names in the option text are the values shown
        /// to users.
        /// </summary>
        [CommandLineOption("as", "authentication scheme: basic, client-certificate, kerberos or oauth2", GroupId = Security)]
        private string AuthenticationScheme { get => ClientProperties.AuthenticationScheme; set => ClientProperties.AuthenticationScheme = value; }
        [CommandLineOption("oat", "OAuth access token", GroupId = Security)]
        private string OauthAccessToken { get => ClientProperties.OauthAccessToken; set => ClientProperties.OauthAccessToken = value; }
        [CommandLineOption("oidt", "OpenID Connect ID token", GroupId = Security)]
        private string OauthIdToken { get => ClientProperties.OauthIdToken; set => ClientProperties.OauthIdToken = value; }
        [CommandLineOption("oiss", "OAuth issuer identifier", GroupId = Security)]
        private string OauthIssuerId { get => ClientProperties.OauthIssuerId; set => ClientProperties.OauthIssuerId = value; }
        /// <summary>
        /// Offered and excluded protocols are separate strings, alongside the minimum and maximum
        /// versions below.
        /// </summary>
        [CommandLineOption("sslp", "TLS protocols to offer", GroupId = Security)]
        private string SslProtocol { get => ClientProperties.SslProtocol; set => ClientProperties.SslProtocol = value; }
        [CommandLineOption("sslx", "TLS protocols to exclude", GroupId = Security)]
        private string SslExcludedProtocols { get => ClientProperties.SslExcludedProtocols; set => ClientProperties.SslExcludedProtocols = value; }
        [CommandLineOption("sslmin", "lowest TLS protocol version", GroupId = Security)]
        private string SslMinProtocolVersion { get => ClientProperties.SslMinProtocolVersion; set => ClientProperties.SslMinProtocolVersion = value; }
        [CommandLineOption("sslmax", "highest TLS protocol version", GroupId = Security)]
        private string SslMaxProtocolVersion { get => ClientProperties.SslMaxProtocolVersion; set => ClientProperties.SslMaxProtocolVersion = value; }
        /// <summary>
        /// Three independent checks: the certificate itself, its dates (-sslvd) and its host name
        /// (-sslvh), each a separate flag.
        /// </summary>
        [CommandLineOption("sslvc", "validate the router's certificate", GroupId = Security)]
        private bool SslValidateCertificate { get => ClientProperties.SslValidateCertificate; set => ClientProperties.SslValidateCertificate = value; }
        [CommandLineOption("sslvd", "validate the certificate's dates", GroupId = Security)]
        private bool SslValidateCertificateDate { get => ClientProperties.SslValidateCertificateDate; set => ClientProperties.SslValidateCertificateDate = value; }
        [CommandLineOption("sslvh", "validate the certificate's host name", GroupId = Security)]
        private bool SslValidateCertificateHostname { get => ClientProperties.SslValidateCertificateHostname; set => ClientProperties.SslValidateCertificateHostname = value; }
        [CommandLineOption("sslc", "TLS cipher suites", GroupId = Security)]
        private string SslCipherSuites { get => ClientProperties.SslCipherSuites; set => ClientProperties.SslCipherSuites = value; }
        [CommandLineOption("sslts", "directory of trusted CA certificates", GroupId = Security)]
        private string SslTrustStoreDir { get => ClientProperties.SslTrustStoreDir; set => ClientProperties.SslTrustStoreDir = value; }
        /// <summary>
        /// Chooses between two ways of handing over the -sslts directory: as a directory path, or
        /// as certificates already loaded.
        /// </summary>
        [CommandLineOption("sslso", "hand the trust store to the API as loaded certificates instead of a directory", GroupId = Security)]
        private bool SslLoadStoreObject { get => ClientProperties.SslLoadStoreObject; set => ClientProperties.SslLoadStoreObject = value; }
        [CommandLineOption("sslcn", "trusted certificate common names", GroupId = Security)]
        private string SslTrustedCommonNameList { get => ClientProperties.SslTrustedCommonNameList; set => ClientProperties.SslTrustedCommonNameList = value; }
        [CommandLineOption("sslcf", "client certificate file", GroupId = Security)]
        private string SslClientCertificateFile { get => ClientProperties.SslClientCertificateFile; set => ClientProperties.SslClientCertificateFile = value; }
        [CommandLineOption("sslkf", "client private key file", GroupId = Security)]
        private string SslClientPrivateKeyFile { get => ClientProperties.SslClientPrivateKeyFile; set => ClientProperties.SslClientPrivateKeyFile = value; }
        [CommandLineOption("sslkp", "password of the client private key file", GroupId = Security)]
        private string SslClientPrivateKeyFilePassword { get => ClientProperties.SslClientPrivateKeyFilePassword; set => ClientProperties.SslClientPrivateKeyFilePassword = value; }
        /// <summary>
        /// Takes a transport name. The downgrade happens after login, so the login itself still
        /// runs over TLS.
        /// </summary>
        [CommandLineOption("ssld", "after login, downgrade the connection to this transport (e.g. plain text)", GroupId = Security)]
        private string SslConnectionDowngradeTo { get => ClientProperties.SslConnectionDowngradeTo; set => ClientProperties.SslConnectionDowngradeTo = value; }
        #endregion

        #region Publishing
        /// <summary>
        /// The topic list has two readers: publishers read it from PublishProperties, and
        /// postParsing copies the same array into CacheProperties.TopicsList so -cnr requests go to
        /// these topics too.
        /// </summary>
        [CommandLineOption("ptl", "topics to publish to (also the topics of -cnr cache requests); an entry #queue/NAME is the queue NAME", GroupId = Publishing)]
        private string[] PublishTopics { get => PublishProperties.TopicsList; set => PublishProperties.TopicsList = value; }
        /// <summary>
        /// Queues get their own list here, while -ptl can also name a queue through its #queue/NAME
        /// entry form.
        /// </summary>
        [CommandLineOption("pql", "queues to publish to", GroupId = Publishing)]
        private string[] PublishQueues { get => PublishProperties.QueuesList; set => PublishProperties.QueuesList = value; }
        /// <summary>
        /// The count is the total across all clients, not a per-client figure.
        /// </summary>
        [CommandLineOption("mn", "number of messages to publish, across all clients", GroupId = Publishing)]
        internal long NumMsgs { get => PublishProperties.NumMsgsAcrossAllClients; set => PublishProperties.NumMsgsAcrossAllClients = value; }
        /// <summary>
        /// postParsing copies this rate into CacheProperties.MsgRate, so a single -mr paces both
        /// publishing and cache requests.
        /// </summary>
        [CommandLineOption("mr", "rate per publisher (msg/s; also the -cnr cache request rate)", GroupId = Publishing)]
        private double MsgRate { get => PublishProperties.MsgRate; set => PublishProperties.MsgRate = value; }
        /// <summary>
        /// Without -mrm a publisher that has fallen behind sends faster to catch up; with it, the
        /// rate is only ever a ceiling. The -epl key BRARARIA_SDKPERF_MTR_CATCHUP_NS bounds how far
        /// behind catching up still applies.
        /// </summary>
        [CommandLineOption("mrm", "-mr is a ceiling: a publisher that falls behind does not catch up", GroupId = Publishing)]
        private bool MsgRateIsMax { get => PublishProperties.MsgRateIsMax; set => PublishProperties.MsgRateIsMax = value; }
        /// <summary>
        /// Stored in ClientProperties, not PublishProperties, even though it shapes how publishing
        /// is timed.
        /// </summary>
        [CommandLineOption("spl", "smooth publishing on the tick clock; latency measured from the scheduled send time", GroupId = Publishing)]
        private bool SmoothPubCalcLat { get => ClientProperties.SmoothPubCalcLat; set => ClientProperties.SmoothPubCalcLat = value; }
        /// <summary>
        /// The rate is checked after this many messages. For example, 100 means the pace is
        /// compared with -mr once per 100 messages sent.
        /// </summary>
        [CommandLineOption("rci", "messages between rate checks", GroupId = Publishing)]
        private int RateCheckInterval { get => PublishProperties.RateCheckInterval; set => PublishProperties.RateCheckInterval = value; }
        /// <summary>
        /// Bursts need both durations. For example, -bd=0.5 with -ibd=2 publishes for half a second
        /// and then pauses two seconds, over and over.
        /// </summary>
        [CommandLineOption("bd", "burst duration (s); with -ibd publishing runs in bursts", GroupId = Publishing)]
        private double BurstDuration { get => PublishProperties.BurstDuration; set => PublishProperties.BurstDuration = value; }
        [CommandLineOption("ibd", "pause between bursts (s)", GroupId = Publishing)]
        private double InterBurstDuration { get => PublishProperties.InterBurstDuration; set => PublishProperties.InterBurstDuration = value; }
        /// <summary>
        /// -1 keeps sending one message per call; for example, 10 passes ten messages to each send
        /// call.
        /// </summary>
        [CommandLineOption("sm", "messages sent per send call (-1: one at a time)", GroupId = Publishing)]
        private int SendMultiple { get => PublishProperties.SendMultiple; set => PublishProperties.SendMultiple = value; }
        [CommandLineOption("mra", "attempts to publish one message before moving on", GroupId = Publishing)]
        private int MaxResends { get => ClientProperties.MaxResends; set => ClientProperties.MaxResends = value; }
        /// <summary>
        /// Sizes are used in turn: -msa=100,200 gives attachments of 100, 200, 100, 200 bytes and
        /// so on. The XML sizes work the same way.
        /// </summary>
        [CommandLineOption("msx", "XML payload sizes (bytes), cycled", GroupId = Publishing)]
        private int[] XmlSizeList { get => PublishProperties.XmlSizeList; set => PublishProperties.XmlSizeList = value; }
        [CommandLineOption("msa", "binary attachment sizes (bytes), cycled", GroupId = Publishing)]
        private int[] AttachmentSizeList { get => PublishProperties.AttachmentSizeList; set => PublishProperties.AttachmentSizeList = value; }
        /// <summary>
        /// Kept here as a raw string, not in PublishProperties. postParsing turns it into
        /// AttachmentSizeList, replacing any -msa value no matter which of the two came first on
        /// the command line.
        /// </summary>
        [CommandLineOption("msas", "attachment size sweep start,step,end (bytes); replaces -msa", GroupId = Publishing)]
        private string AttachmentSizeSweep { get; set; }
        /// <summary>
        /// The two file lists are cycled like the size lists, but supply real file contents instead
        /// of generated payloads.
        /// </summary>
        [CommandLineOption("xmf", "files whose contents are the XML payloads, cycled", GroupId = Publishing)]
        private string[] XmlPayloadList { get => PublishProperties.XmlPayloadList; set => PublishProperties.XmlPayloadList = value; }
        [CommandLineOption("amf", "files whose contents are the binary attachments, cycled", GroupId = Publishing)]
        private string[] AttachmentList { get => PublishProperties.AttachmentList; set => PublishProperties.AttachmentList = value; }
        /// <summary>
        /// An enum option, so its usage hint is the list of the enum's names, produced by
        /// ValueHint.
        /// </summary>
        [CommandLineOption("mt", "delivery mode", GroupId = Publishing)]
        private MessageDeliveryMode MsgType { get => PublishProperties.MsgType; set => PublishProperties.MsgType = value; }
        [CommandLineOption("cos", "class of service", GroupId = Publishing)]
        private UserCos UserCos { get => PublishProperties.UserCos; set => PublishProperties.UserCos = value; }
        [CommandLineOption("pto", "deliver each message to one subscriber only", GroupId = Publishing)]
        private bool PubToOne { get => PublishProperties.PubToOne; set => PublishProperties.PubToOne = value; }
        /// <summary>
        /// The two priorities are stored in ClientProperties even though they sit under publishing;
        /// -1 leaves each one at its default.
        /// </summary>
        [CommandLineOption("dlp", "deliver-to-one priority among local subscribers (-1: default)", GroupId = Publishing)]
        private int DtoLocalPriority { get => ClientProperties.DtoLocalPriority; set => ClientProperties.DtoLocalPriority = value; }
        [CommandLineOption("dnp", "deliver-to-one priority among network subscribers (-1: default)", GroupId = Publishing)]
        private int DtoNetworkPriority { get => ClientProperties.DtoNetworkPriority; set => ClientProperties.DtoNetworkPriority = value; }
        /// <summary>
        /// A long, so large millisecond values fit; -1 sends messages without a time to live.
        /// </summary>
        [CommandLineOption("ttl", "message time to live (ms, -1: none)", GroupId = Publishing)]
        private long TTL { get => PublishProperties.TTL; set => PublishProperties.TTL = value; }
        [CommandLineOption("dmq", "messages may go to the dead message queue", GroupId = Publishing)]
        private bool DMQEligible { get => PublishProperties.DMQEligible; set => PublishProperties.DMQEligible = value; }
        [CommandLineOption("ee", "messages may be elided", GroupId = Publishing)]
        private bool Eliding { get => PublishProperties.Eliding; set => PublishProperties.Eliding = value; }
        [CommandLineOption("hct", "HTTP content type set on messages", GroupId = Publishing)]
        private string HttpContentType { get => PublishProperties.HttpContentType; set => PublishProperties.HttpContentType = value; }
        [CommandLineOption("hce", "HTTP content encoding set on messages", GroupId = Publishing)]
        private string HttpContentEncoding { get => PublishProperties.HttpContentEncoding; set => PublishProperties.HttpContentEncoding = value; }
        /// <summary>
        /// Keys are cycled like the payload lists: -pkl=k1,k2 gives messages the keys k1, k2, k1,
        /// and so on.
        /// </summary>
        [CommandLineOption("pkl", "partition keys, cycled over the published messages", GroupId = Publishing)]
        private string[] PartitionKeyList { get => PublishProperties.PartitionKeyList; set => PublishProperties.PartitionKeyList = value; }
        /// <summary>
        /// An array of enum values; ValueHint unwraps the array element type, so the hint lists the
        /// enum names followed by ",...".
        /// </summary>
        [CommandLineOption("motl", "message object types, cycled over the published messages", GroupId = Publishing)]
        private MessageObjectType[] MessageObjectTypeList { get => PublishProperties.MessageObjectTypeList; set => PublishProperties.MessageObjectTypeList = value; }
        /// <summary>
        /// Both offsets shift values written into the tool data. They let several tool instances
        /// publish ids that do not collide; for example, -sio=10 adds 10 to the stream id.
        /// </summary>
        [CommandLineOption("sio", "offset added to the stream id in the tool data", GroupId = Publishing)]
        private int StreamIdOffset { get => PublishProperties.StreamIdOffset; set => PublishProperties.StreamIdOffset = value; }
        [CommandLineOption("oo", "offset added to the message ids in the tool data", GroupId = Publishing)]
        private int OrderOffset { get => PublishProperties.OrderOffset; set => PublishProperties.OrderOffset = value; }
        [CommandLineOption("uptd", "carry the tool data in user properties instead of the attachment", GroupId = Publishing)]
        private bool WantUserPropToolData { get => ClientProperties.WantUserPropToolData; set => ClientProperties.WantUserPropToolData = value; }
        /// <summary>
        /// An auto-property whose default of 1 comes from the constructor, not from a settings
        /// object.
        /// </summary>
        [CommandLineOption("ped", "seconds to wait after publishing before disconnecting", GroupId = Publishing)]
        internal int PublishEndDelay { get; set; }
        #endregion

        #region Receiving
        /// <summary>
        /// The per-client subscription options are kept as raw strings here. postParsing splits
        /// them with ClientLists into groups by ';' and into entries by ',', and stores the result
        /// in the m_… lists.
        /// </summary>
        [CommandLineOption("stl", "topics each client subscribes to", GroupId = Receiving)]
        private string TopicList { get; set; }
        /// <summary>
        /// Each ';'-separated file name becomes one group, added after any groups that -stl gives.
        /// </summary>
        [CommandLineOption("stf", "files of topics each client subscribes to", GroupId = Receiving)]
        private string TopicFiles { get; set; }
        /// <summary>
        /// -xpe and -xpef fill m_xpeLists, which GetClientSubscriptionList reads.
        /// </summary>
        [CommandLineOption("xpe", "XPath subscriptions on the XML payload", GroupId = Receiving)]
        private string XpeList { get; set; }
        [CommandLineOption("xpef", "files of XPath subscriptions", GroupId = Receiving)]
        private string XpeFiles { get; set; }
        /// <summary>
        /// Held here as a plain string; it has no per-client form.
        /// </summary>
        [CommandLineOption("scn", "add the subscriptions on behalf of this client name", GroupId = Receiving)]
        internal string SubscriptionClientName { get; set; }
        [CommandLineOption("nl", "do not receive the client's own messages", GroupId = Receiving)]
        internal bool WantNoLocal { get => ClientProperties.WantNoLocal; set => ClientProperties.WantNoLocal = value; }
        /// <summary>
        /// An auto-property, so ending the tool with this flag set depends only on the value kept
        /// here.
        /// </summary>
        [CommandLineOption("nsr", "keep the subscriptions when the tool ends", GroupId = Receiving)]
        internal bool ClientNoSubscriptionRemove { get; set; }
        [CommandLineOption("ds", "dispatch each session's messages on a thread of its own", GroupId = Receiving)]
        private bool WantDispatchSession { get => ClientProperties.WantDispatchSession; set => ClientProperties.WantDispatchSession = value; }
        [CommandLineOption("ssd", "delay per received message to act as a slow subscriber (ms, -1: none)", GroupId = Receiving)]
        private int SlowSubDelay { get => ClientProperties.SlowSubDelayInMsec; set => ClientProperties.SlowSubDelayInMsec = value; }
        [CommandLineOption("md", "print every received message", GroupId = Receiving)]
        private bool WantMsgDump { get => ClientProperties.WantMsgDump; set => ClientProperties.WantMsgDump = value; }
        #endregion

        #region Guaranteed messaging and endpoints
        /// <summary>
        /// -sql and -sqf fill m_queueLists. -qb also reads the queues given here, but only client
        /// 1's.
        /// </summary>
        [CommandLineOption("sql", "queues each client consumes from", GroupId = Guaranteed)]
        private string QueueList { get; set; }
        [CommandLineOption("sqf", "files of queues each client consumes from", GroupId = Guaranteed)]
        private string QueueFiles { get; set; }
        /// <summary>
        /// Durable topic endpoints take their topics from -stl, so the two options are meant to be
        /// used together.
        /// </summary>
        [CommandLineOption("dte", "durable topic endpoints each client consumes from (topics from -stl)", GroupId = Guaranteed)]
        private string DteList { get; set; }
        [CommandLineOption("dtef", "files of durable topic endpoints", GroupId = Guaranteed)]
        private string DteFiles { get; set; }
        [CommandLineOption("sel", "selectors of each client's flows", GroupId = Guaranteed)]
        private string SelectorList { get; set; }
        /// <summary>
        /// Selectors can contain ',' or ';', which ClientLists would split on, so the file form
        /// keeps each line whole as one selector.
        /// </summary>
        [CommandLineOption("self", "files of selectors, one per line (for selectors holding ',' or ';')", GroupId = Guaranteed)]
        private string SelectorFiles { get; set; }
        [CommandLineOption("tte", "temporary topic endpoints per client (topics from -stl)", GroupId = Guaranteed)]
        internal int NumTempTopicEndpoints { get; set; }
        /// <summary>
        /// The same count means two things: with -stl the client's topics are mapped onto the
        /// temporary queues, and without -stl the queues are published to.
        /// </summary>
        [CommandLineOption("tqe", "temporary queues per client; with -stl topics are mapped to them, else they are published to", GroupId = Guaranteed)]
        internal int NumTempQueueEndpoints { get; set; }
        /// <summary>
        /// Provisioning covers the -sql queues or the -dte endpoints, and the same flag removes
        /// them when the tool ends.
        /// </summary>
        [CommandLineOption("pe", "provision the -sql queues or -dte endpoints first and remove them at the end", GroupId = Guaranteed)]
        internal bool WantProvisionedEndpoints { get; set; }
        [CommandLineOption("iee", "ignore 'already exists' errors when provisioning", GroupId = Guaranteed)]
        private bool IgnoreExistsErrors { get => ClientProperties.IgnoreExistsErrors; set => ClientProperties.IgnoreExistsErrors = value; }
        /// <summary>
        /// Nullable enums: null means the option was not given. ValueHint unwraps Nullable so the
        /// listing still shows the enum names, and PrintMoreUsage shows the null default as "none".
        /// </summary>
        [CommandLineOption("pea", "access type of provisioned endpoints", GroupId = Guaranteed)]
        internal EndpointAccessType? PEAccessType { get; set; }
        [CommandLineOption("pep", "permission of other clients on provisioned endpoints", GroupId = Guaranteed)]
        internal EndpointPermission? PEPermission { get; set; }
        /// <summary>
        /// These four start at -1 through the constructor, meaning not given. The quota is in
        /// megabytes and the size in bytes.
        /// </summary>
        [CommandLineOption("pems", "largest message an endpoint accepts (bytes, -1: default)", GroupId = Guaranteed)]
        internal int PEMaxMsgSize { get; set; }
        [CommandLineOption("peq", "endpoint spool quota (MB, -1: default)", GroupId = Guaranteed)]
        internal int PEQuota { get; set; }
        /// <summary>
        /// A three-state int instead of a bool, so "not given" (-1) can be told apart from an
        /// explicit 0.
        /// </summary>
        [CommandLineOption("pert", "1: the endpoint honours message TTL, 0: it does not, -1: default", GroupId = Guaranteed)]
        internal int PERespectTTL { get; set; }
        [CommandLineOption("pemr", "redeliveries before a message is discarded (-1: default)", GroupId = Guaranteed)]
        internal int PEMaxMsgRedelivery { get; set; }
        [CommandLineOption("pedn", "tell publishers when an endpoint discards their messages", GroupId = Guaranteed)]
        internal EndpointDiscardBehavior? DiscardNotifySender { get; set; }
        /// <summary>
        /// With -ca the tool acknowledges messages itself; -sop picks the outcome used for each
        /// one.
        /// </summary>
        [CommandLineOption("ca", "the tool acknowledges each received message itself", GroupId = Guaranteed)]
        private bool ClientAck { get => ClientProperties.ClientAck; set => ClientProperties.ClientAck = value; }
        /// <summary>
        /// Outcomes are taken in turn. For example, -sop=AAR accepts two messages, rejects the
        /// third, then repeats: accepted, accepted, rejected, and so on.
        /// </summary>
        [CommandLineOption("sop", "settlement outcomes cycled over received messages: letters A(ccepted), R(ejected), F(ailed)", GroupId = Guaranteed)]
        internal string SettlementPattern { get => ClientProperties.SettlementPattern; set => ClientProperties.SettlementPattern = value; }
        [CommandLineOption("rso", "settlement outcomes the flows must support (A, R, F letters)", GroupId = Guaranteed)]
        internal string RequiredSettlementPattern { get => ClientProperties.RequiredSettlementPattern; set => ClientProperties.RequiredSettlementPattern = value; }
        [CommandLineOption("afi", "ask for active-flow indications on the flows", GroupId = Guaranteed)]
        internal bool ADActiveFlowIndication { get; set; }
        /// <summary>
        /// Both flow-reconnect settings use -1 for the default and are stored in ClientProperties.
        /// </summary>
        [CommandLineOption("fra", "flow reconnect attempts (-1: default)", GroupId = Guaranteed)]
        internal int FlowReconnectAttempts { get => ClientProperties.FlowReconnectAttempts; set => ClientProperties.FlowReconnectAttempts = value; }
        [CommandLineOption("fri", "wait between flow reconnect attempts (ms, -1: default)", GroupId = Guaranteed)]
        internal int FlowReconnectIntervalInMsecs { get => ClientProperties.FlowReconnectIntervalInMsecs; set => ClientProperties.FlowReconnectIntervalInMsecs = value; }
        /// <summary>
        /// Three replay choices: from the beginning (-rp), from a date (-rpd) or after a message id
        /// (-rpm). The last two are kept as strings, exactly as given.
        /// </summary>
        [CommandLineOption("rp", "replay the endpoint's messages from the beginning when binding", GroupId = Guaranteed)]
        internal bool WantReplay { get => ClientProperties.WantReplay; set => ClientProperties.WantReplay = value; }
        [CommandLineOption("rpd", "replay from this date (ISO 8601)", GroupId = Guaranteed)]
        internal string WantReplayFromDate { get => ClientProperties.WantReplayFromDate; set => ClientProperties.WantReplayFromDate = value; }
        [CommandLineOption("rpm", "replay after this replication-group message id", GroupId = Guaranteed)]
        internal string WantReplayFromMsgId { get => ClientProperties.WantReplayFromMsgId; set => ClientProperties.WantReplayFromMsgId = value; }
        /// <summary>
        /// Publish-side window and timer; the -as… options below are the matching settings on the
        /// receive side.
        /// </summary>
        [CommandLineOption("apw", "publish window size (-1: default)", GroupId = Guaranteed)]
        private int ADPublishWindowSize { get => ClientProperties.ADPublishWindowSize; set => ClientProperties.ADPublishWindowSize = value; }
        [CommandLineOption("apa", "publish acknowledgement timer (ms, -1: default)", GroupId = Guaranteed)]
        private int ADPublishAckTimer { get => ClientProperties.ADPublishAckTimerInMsecs; set => ClientProperties.ADPublishAckTimerInMsecs = value; }
        /// <summary>
        /// An empty string leaves the acknowledgement event mode at the API's default.
        /// </summary>
        [CommandLineOption("aem", "publisher acknowledgement event mode: per-msg or windowed (empty: default)", GroupId = Guaranteed)]
        internal string ADAckEventMode { get => ClientProperties.ADAckEventMode; set => ClientProperties.ADAckEventMode = value; }
        [CommandLineOption("asw", "flow window size (-1: default)", GroupId = Guaranteed)]
        private int ADSubscribeWindowSize { get => ClientProperties.ADSubscribeWindowSize; set => ClientProperties.ADSubscribeWindowSize = value; }
        [CommandLineOption("ast", "flow acknowledgement threshold (% of window, -1: default)", GroupId = Guaranteed)]
        private int ADSubscribeWindowThreshold { get => ClientProperties.ADSubscribeWindowThreshold; set => ClientProperties.ADSubscribeWindowThreshold = value; }
        [CommandLineOption("asa", "flow acknowledgement timer (ms, -1: default)", GroupId = Guaranteed)]
        private int ADSubscribeAckTimeout { get => ClientProperties.ADSubscribeAckTimeout; set => ClientProperties.ADSubscribeAckTimeout = value; }
        /// <summary>
        /// Kept in PublishProperties. For example, 10 asks for an immediate acknowledgement on the
        /// 10th, 20th, 30th message and so on, and 0 never asks.
        /// </summary>
        [CommandLineOption("aai", "ask for an immediate acknowledgement on every Nth message (0: never)", GroupId = Guaranteed)]
        private int ADAckImmediatelyInterval { get => PublishProperties.ADAckImmediatelyInterval; set => PublishProperties.ADAckImmediatelyInterval = value; }
        /// <summary>
        /// 0 means no transactions at all. For example, 10 commits after every ten messages on a
        /// transacted session.
        /// </summary>
        [CommandLineOption("txs", "transaction size: messages per commit on transacted sessions (0: no transactions)", GroupId = Guaranteed)]
        internal int ADTransactionSize { get => ClientProperties.ADTransactionSize; set => ClientProperties.ADTransactionSize = value; }
        /// <summary>
        /// For example, -txr=1 rolls back every transaction, the final one included, and -txr=5
        /// rolls back the 5th, 10th and so on.
        /// </summary>
        [CommandLineOption("txr", "roll back every Nth transaction instead of committing (1: also the final one)", GroupId = Guaranteed)]
        internal int ADTransactionRollbackInterval { get => ClientProperties.ADTransactionRollbackInterval; set => ClientProperties.ADTransactionRollbackInterval = value; }
        [CommandLineOption("txi", "transacted session idle time (ms, 0: none)", GroupId = Guaranteed)]
        internal int ADTransactionIdleTime { get => ClientProperties.ADTransactionIdleTime; set => ClientProperties.ADTransactionIdleTime = value; }
        [CommandLineOption("sfc", "publishers skip the final commit", GroupId = Guaranteed)]
        private bool SkipFinalCommit { get => PublishProperties.SkipFinalCommit; set => PublishProperties.SkipFinalCommit = value; }
        /// <summary>
        /// Browsing uses only client 1 and only the first -sel selector, instead of each client's
        /// own groups.
        /// </summary>
        [CommandLineOption("qb", "browse client 1's -sql queues instead of consuming (first -sel selector)", GroupId = Guaranteed)]
        internal bool WantQueueBrowsing { get; set; }
        /// <summary>
        /// The two browse settings combine: -qbd picks which browsed messages are removed, and -qbb
        /// how many are held before they are removed together.
        /// </summary>
        [CommandLineOption("qbd", "remove every Nth browsed message (0: none)", GroupId = Guaranteed)]
        internal int QueueBrowserDeleteFrequency { get; set; }
        [CommandLineOption("qbb", "browsed messages held before they are removed together (0: remove at once)", GroupId = Guaranteed)]
        internal int QueueBrowserDeleteBufferSize { get; set; }
        #endregion

        #region Cache
        /// <summary>
        /// Kept in ClientProperties.CacheName; per its text, a name is what turns on the cache
        /// session and cache statistics.
        /// </summary>
        [CommandLineOption("cn", "cache name; enables the cache session and cache statistics", GroupId = CacheGroup)]
        internal string CacheName { get => ClientProperties.CacheName; set => ClientProperties.CacheName = value; }
        /// <summary>
        /// Stored as CacheProperties.NumMsgs. The request topics and rate are not set here:
        /// postParsing copies them from -ptl and -mr.
        /// </summary>
        [CommandLineOption("cnr", "number of cache requests to send at the -mr rate on the -ptl topics", GroupId = CacheGroup)]
        internal long CacheNumRequests { get => CacheProperties.NumMsgs; set => CacheProperties.NumMsgs = value; }
        /// <summary>
        /// Works only together with -stl, which supplies the subscriptions that each carry a
        /// request.
        /// </summary>
        [CommandLineOption("crs", "with -stl, send a cache request with each subscription", GroupId = CacheGroup)]
        internal bool CacheRequestOnSubscribe { get => ClientProperties.CacheRequestOnSubscribe; set => ClientProperties.CacheRequestOnSubscribe = value; }
        /// <summary>
        /// The constructor's default of FlowThru is what PrintMoreUsage shows for this option.
        /// </summary>
        [CommandLineOption("cld", "what happens to live messages that arrive during a cache request", GroupId = CacheGroup)]
        internal CacheLiveDataAction CacheLiveData { get => CacheProperties.LiveDataAction; set => CacheProperties.LiveDataAction = value; }
        /// <summary>
        /// On by default from the constructor; turn it off with -cwc=false.
        /// </summary>
        [CommandLineOption("cwc", "wait for each cache request to finish before the next", GroupId = CacheGroup)]
        private bool CacheWaitForConfirm { get => CacheProperties.WaitForConfirm; set => CacheProperties.WaitForConfirm = value; }
        /// <summary>
        /// Both sequence bounds use -1 for none and are longs, matching the sequence numbers they
        /// bound.
        /// </summary>
        [CommandLineOption("cmin", "lowest sequence number to request (-1: none)", GroupId = CacheGroup)]
        private long CacheReqMinSeq { get => CacheProperties.CacheReqMinSeq; set => CacheProperties.CacheReqMinSeq = value; }
        [CommandLineOption("cmax", "highest sequence number to request (-1: none)", GroupId = CacheGroup)]
        private long CacheReqMaxSeq { get => CacheProperties.CacheReqMaxSeq; set => CacheProperties.CacheReqMaxSeq = value; }
        [CommandLineOption("cmm", "most messages per topic a request returns (-1: default)", GroupId = CacheGroup)]
        private int CacheMaxMsgsPerTopic { get => ClientProperties.CacheMaxMsgsPerTopic; set => ClientProperties.CacheMaxMsgsPerTopic = value; }
        [CommandLineOption("cma", "oldest cached message a request returns (s, -1: default)", GroupId = CacheGroup)]
        private int CacheMaxAge { get => ClientProperties.CacheMaxAge; set => ClientProperties.CacheMaxAge = value; }
        [CommandLineOption("cto", "cache request timeout (ms, -1: default)", GroupId = CacheGroup)]
        private int CacheTimeout { get => ClientProperties.CacheTimeoutInMsecs; set => ClientProperties.CacheTimeoutInMsecs = value; }
        #endregion

        #region Statistics and checks
        /// <summary>
        /// Latency is measured from tool data carried in each message; -spl changes the starting
        /// point to the scheduled send time.
        /// </summary>
        [CommandLineOption("l", "measure latency (tool data in each message)", GroupId = Statistics)]
        private bool WantLatency { get => StatsProperties.WantLatency; set => StatsProperties.WantLatency = value; }
        [CommandLineOption("lat", "print the full latency distribution", GroupId = Statistics)]
        internal bool WantFullLatencyStats { get; set; }
        /// <summary>
        /// The bucket count and the granularity together set the measured range: with N buckets of
        /// width 2^G ticks, the range covers N times 2^G ticks.
        /// </summary>
        [CommandLineOption("lb", "latency buckets", GroupId = Statistics)]
        private int LatencyNumBuckets { get => StatsProperties.LatencyNumBuckets; set => StatsProperties.LatencyNumBuckets = value; }
        /// <summary>
        /// Each step of N doubles the bucket width: 0 gives 1 tick, 3 gives 8 ticks and 10 gives
        /// 1024 ticks.
        /// </summary>
        [CommandLineOption("lg", "latency bucket granularity (bucket width is 2^N ticks)", GroupId = Statistics)]
        private int LatencyGranularity { get => StatsProperties.LatencyGranularity; set => StatsProperties.LatencyGranularity = value; }
        /// <summary>
        /// A double, so fractions of a second work; for example, 0.5 drops the samples from the
        /// first half second.
        /// </summary>
        [CommandLineOption("lw", "seconds of latency samples ignored at the start", GroupId = Statistics)]
        private double LatencyWarmup { get => StatsProperties.LatencyWarmupInSec; set => StatsProperties.LatencyWarmupInSec = value; }
        [CommandLineOption("pc", "check payload integrity (CRC)", GroupId = Statistics)]
        private bool WantPayloadCheck { get => StatsProperties.WantPayloadCheck; set => StatsProperties.WantPayloadCheck = value; }
        /// <summary>
        /// The order check counts lost, duplicate and redelivered messages; -om keeps its history
        /// so it can be printed as well.
        /// </summary>
        [CommandLineOption("oc", "check message order and count lost, duplicate and redelivered messages", GroupId = Statistics)]
        private bool WantOrderCheck { get => StatsProperties.WantOrderCheck; set => StatsProperties.WantOrderCheck = value; }
        [CommandLineOption("om", "remember the order-check history and print it", GroupId = Statistics)]
        private bool WantOrderMemory { get => StatsProperties.WantOrderMemory; set => StatsProperties.WantOrderMemory = value; }
        [CommandLineOption("cid", "count received messages per consumer id", GroupId = Statistics)]
        private bool WantCIDStats { get => StatsProperties.WantCIDStats; set => StatsProperties.WantCIDStats = value; }
        [CommandLineOption("fmc", "inspect the full content of each received message", GroupId = Statistics)]
        private bool WantFullMsgCheck { get => StatsProperties.WantFullMsgCheck; set => StatsProperties.WantFullMsgCheck = value; }
        [CommandLineOption("udc", "check the user data of received messages", GroupId = Statistics)]
        private bool WantUDCheck { get => StatsProperties.WantUDCheck; set => StatsProperties.WantUDCheck = value; }
        [CommandLineOption("arc", "check guaranteed-messaging responses", GroupId = Statistics)]
        private bool WantADResponseCheck { get => StatsProperties.WantADResponseCheck; set => StatsProperties.WantADResponseCheck = value; }
        /// <summary>
        /// One flag covers both ends: published messages are structured-data messages, and received
        /// ones are checked.
        /// </summary>
        [CommandLineOption("sdm", "publish structured-data interop messages and check them on receipt", GroupId = Statistics)]
        private bool WantSdmCheck { get => StatsProperties.WantSdmCheck; set => StatsProperties.WantSdmCheck = value; }
        /// <summary>
        /// Whole seconds, as the property is an int.
        /// </summary>
        [CommandLineOption("rsi", "interval of rate statistics (s)", GroupId = Statistics)]
        private int RateStatsInterval { get => StatsProperties.RateStatsInterval; set => StatsProperties.RateStatsInterval = value; }
        [CommandLineOption("di", "count messages with the discard indication set", GroupId = Statistics)]
        private bool WantDIStats { get => ClientProperties.WantDIStats; set => ClientProperties.WantDIStats = value; }
        [CommandLineOption("cmot", "check the object type of received messages", GroupId = Statistics)]
        internal bool WantMessageObjTypeCheck { get => ClientProperties.WantMessageObjTypeCheck; set => ClientProperties.WantMessageObjTypeCheck = value; }
        /// <summary>
        /// An auto-property, so the CSV choice is held on this object and not in StatsProperties.
        /// </summary>
        [CommandLineOption("tps", "print messages and throughput per subscriber as CSV", GroupId = Statistics)]
        internal bool ThroughputPerSubscriber { get; set; }
        #endregion

        #region Trace propagation
        /// <summary>
        /// The master trace switch. -tcc and -ttc pick which contexts go on published messages, and
        /// -tcr handles the receive side.
        /// </summary>
        [CommandLineOption("tcp", "trace messages: start spans, propagate trace context and baggage", GroupId = Tracing)]
        private bool WantTraceContextProp { get => ClientProperties.WantTraceContextProp; set => ClientProperties.WantTraceContextProp = value; }
        [CommandLineOption("tcc", "set the creation context on published messages", GroupId = Tracing)]
        private bool WantTraceCreationContext { get => PublishProperties.WantTraceCreationContext; set => PublishProperties.WantTraceCreationContext = value; }
        [CommandLineOption("ttc", "set the transport context on published messages", GroupId = Tracing)]
        private bool WantTraceTransportContext { get => PublishProperties.WantTraceTransportContext; set => PublishProperties.WantTraceTransportContext = value; }
        [CommandLineOption("tcr", "copy the context of received messages on to the receive spans", GroupId = Tracing)]
        private bool WantTraceCopyReceiveContext { get => ClientProperties.WantTraceCopyReceiveContext; set => ClientProperties.WantTraceCopyReceiveContext = value; }
        /// <summary>
        /// Baggage uses the same k=v,k=v form as -epl, but is one string in PublishProperties, not
        /// an array.
        /// </summary>
        [CommandLineOption("tb", "baggage set on published messages: k1=v1,k2=v2", GroupId = Tracing)]
        private string TraceBaggage { get => PublishProperties.TraceBaggage; set => PublishProperties.TraceBaggage = value; }
        /// <summary>
        /// An empty value means spans are not exported; the batch, queue and delay settings below
        /// only shape an export that is set up.
        /// </summary>
        [CommandLineOption("tec", "OTLP collector endpoint spans are exported to (empty: no export)", GroupId = Tracing)]
        private string TraceExporterConnectionString { get => ClientProperties.TraceExporterConnectionString; set => ClientProperties.TraceExporterConnectionString = value; }
        [CommandLineOption("teb", "spans per export batch", GroupId = Tracing)]
        private int TraceExporterBatchSize { get => ClientProperties.TraceExporterBatchSize; set => ClientProperties.TraceExporterBatchSize = value; }
        [CommandLineOption("teq", "spans queued for export at most", GroupId = Tracing)]
        private int TraceExporterQueueSize { get => ClientProperties.TraceExporterQueueSize; set => ClientProperties.TraceExporterQueueSize = value; }
        [CommandLineOption("ted", "delay between exports (ms)", GroupId = Tracing)]
        private int TraceExporterScheduleDelay { get => ClientProperties.TraceExporterScheduleDelay; set => ClientProperties.TraceExporterScheduleDelay = value; }
        #endregion

        #region Schema registry
        /// <summary>
        /// Setting a URL turns serdes on in postParsing through the |= on WantSERDES, so -sds is
        /// not needed together with -sru.
        /// </summary>
        [CommandLineOption("sru", "schema registry URL; turns on serdes (-sds) and the SERDES report", GroupId = Registry)]
        internal string SchemaRegistryHost { get => ClientProperties.SchemaRegistryUrl; set => ClientProperties.SchemaRegistryUrl = value; }
        [CommandLineOption("sds", "serialize published objects and deserialize received messages", GroupId = Registry)]
        private bool WantSERDES { get => ClientProperties.WantSERDES; set => ClientProperties.WantSERDES = value; }
        /// <summary>
        /// Starts as an empty array, so postParsing's Select builds an empty SchemaList when -srsf
        /// is absent. Each file becomes one helper through CreateSchemaHelper.
        /// </summary>
        [CommandLineOption("srsf", "schema files (.avsc: Avro, else JSON Schema); published objects are made from them, cycled", GroupId = Registry)]
        private string[] SchemaFiles { get; set; } = new string[0];
        /// <summary>
        /// Read by CreateSchemaHelper, which chooses a static or a dynamic helper for every -srsf
        /// file according to this one flag.
        /// </summary>
        [CommandLineOption("srsc", "publish one fixed object per schema instead of fresh random ones", GroupId = Registry)]
        private bool SchemaRegistryUseStaticContent { get => ClientProperties.SchemaRegistryUseStaticContent; set => ClientProperties.SchemaRegistryUseStaticContent = value; }
        [CommandLineOption("srun", "registry username", GroupId = Registry)]
        private string SchemaRegistryUsername { get => ClientProperties.SchemaRegistryUsername; set => ClientProperties.SchemaRegistryUsername = value; }
        [CommandLineOption("srpw", "registry password", GroupId = Registry)]
        private string SchemaRegistryPassword { get => ClientProperties.SchemaRegistryPassword; set => ClientProperties.SchemaRegistryPassword = value; }
        /// <summary>
        /// Two separate ways to trust the registry's certificate: skip validation entirely, or
        /// trust CAs from the -srts directory.
        /// </summary>
        [CommandLineOption("srdcv", "do not validate the registry's TLS certificate", GroupId = Registry)]
        private bool SchemaRegistryDisableCertValidation { get => ClientProperties.SchemaRegistryDisableCertValidation; set => ClientProperties.SchemaRegistryDisableCertValidation = value; }
        [CommandLineOption("srts", "directory of CA certificates trusted for the registry", GroupId = Registry)]
        private string SchemaRegistryTrustStoreDir { get => ClientProperties.SchemaRegistryTrustStoreDir; set => ClientProperties.SchemaRegistryTrustStoreDir = value; }
        [CommandLineOption("srar", "register the schema when the registry lacks it", GroupId = Registry)]
        private bool SchemaRegistryAutoRegisterArtifact { get => ClientProperties.SchemaRegistryAutoRegisterArtifact; set => ClientProperties.SchemaRegistryAutoRegisterArtifact = value; }
        /// <summary>
        /// Used only with -srar. The three words pick what happens when the artifact already
        /// exists: fail, create a new version, or look for an equal version and create one only if
        /// none is found.
        /// </summary>
        [CommandLineOption("srara", "with -srar, when the artifact exists: fail, create (a new version) or find (an equal version, else create)", GroupId = Registry)]
        private string SchemaRegistryAutoRegisterIfExistsAction { get => ClientProperties.SchemaRegistryAutoRegisterIfExistsAction; set => ClientProperties.SchemaRegistryAutoRegisterIfExistsAction = value; }
        [CommandLineOption("srfl", "serialize with the artifact's latest version", GroupId = Registry)]
        private bool SchemaRegistryFindLatestArtifact { get => ClientProperties.SchemaRegistryFindLatestArtifact; set => ClientProperties.SchemaRegistryFindLatestArtifact = value; }
        /// <summary>
        /// Kept as given, a full type name. The example in the text names a generic type by its
        /// assembly-qualified form, comma and assembly included.
        /// </summary>
        [CommandLineOption("srrs", "artifact id strategy type (default: the destination, or the -srtp profile), e.g. \"Brararia.SchemaRegistry.Serdes.Avro.RecordIdStrategy`1, Brararia.SchemaRegistry.Serdes.Avro\" (the Avro record name)", GroupId = Registry)]
        private string SchemaRegistryResolverStrategy { get => ClientProperties.SchemaRegistryResolverStrategy; set => ClientProperties.SchemaRegistryResolverStrategy = value; }
        [CommandLineOption("srtp", "topic profile: topic,artifactId,... pairs (artifactId NULL: none; topics may hold wildcards)", GroupId = Registry)]
        private string SchemaRegistryTopicProfile { get => ClientProperties.SchemaRegistryTopicProfile; set => ClientProperties.SchemaRegistryTopicProfile = value; }
        /// <summary>
        /// The three overrides are independent strings: group id, artifact id and version can each
        /// be set without the others.
        /// </summary>
        [CommandLineOption("srgo", "use this group id", GroupId = Registry)]
        private string SchemaRegistryGroupIdOverride { get => ClientProperties.SchemaRegistryGroupIdOverride; set => ClientProperties.SchemaRegistryGroupIdOverride = value; }
        [CommandLineOption("srao", "use this artifact id", GroupId = Registry)]
        private string SchemaRegistryArtifactIdOverride { get => ClientProperties.SchemaRegistryArtifactIdOverride; set => ClientProperties.SchemaRegistryArtifactIdOverride = value; }
        [CommandLineOption("srvo", "use this artifact version", GroupId = Registry)]
        private string SchemaRegistryVersionOverride { get => ClientProperties.SchemaRegistryVersionOverride; set => ClientProperties.SchemaRegistryVersionOverride = value; }
        /// <summary>
        /// Used by the JSON Schema serdes only, and normally the same path as the -srsf file.
        /// </summary>
        [CommandLineOption("srsl", "JSON Schema serdes: the schema file published objects are looked up or registered by (usually the -srsf file)", GroupId = Registry)]
        private string SchemaRegistrySchemaLocation { get => ClientProperties.SchemaRegistrySchemaLocation; set => ClientProperties.SchemaRegistrySchemaLocation = value; }
        /// <summary>
        /// An array, so both header forms can be given in one option.
        /// </summary>
        [CommandLineOption("srhi", "schema id headers: SCHEMA_ID, SCHEMA_ID_STRING", GroupId = Registry)]
        private string[] SchemaRegistrySchemaHeaderIdentifiers { get => ClientProperties.SchemaRegistrySchemaHeaderIdentifiers; set => ClientProperties.SchemaRegistrySchemaHeaderIdentifiers = value; }
        [CommandLineOption("srae", "Avro encoding: binary or json", GroupId = Registry)]
        private string SchemaRegistryAvroEncoding { get => ClientProperties.SchemaRegistryAvroEncoding; set => ClientProperties.SchemaRegistryAvroEncoding = value; }
        /// <summary>
        /// Two JSON Schema validation switches: -srdsv turns validation off, and -srvc moves it
        /// into the receive callback.
        /// </summary>
        [CommandLineOption("srdsv", "JSON Schema serdes: do not validate objects against the schema", GroupId = Registry)]
        private bool SchemaRegistryDisableSchemaValidation { get => ClientProperties.SchemaRegistryDisableSchemaValidation; set => ClientProperties.SchemaRegistryDisableSchemaValidation = value; }
        [CommandLineOption("srvc", "JSON Schema serdes: validate in the receive callback", GroupId = Registry)]
        private bool SchemaRegistrySchemaValidationInCallback { get => ClientProperties.SchemaRegistrySchemaValidationInCallback; set => ClientProperties.SchemaRegistrySchemaValidationInCallback = value; }
        /// <summary>
        /// Cache time to live in milliseconds, a long; -1 keeps the default. -srncl skips caching
        /// for latest-version lookups only.
        /// </summary>
        [CommandLineOption("srct", "how long looked-up schemas stay cached (ms, -1: default)", GroupId = Registry)]
        private long SchemaRegistryCacheTTL { get => ClientProperties.SchemaRegistryCacheTTL; set => ClientProperties.SchemaRegistryCacheTTL = value; }
        [CommandLineOption("srncl", "do not cache the latest-version lookups", GroupId = Registry)]
        private bool SchemaRegistryNoCacheLatest { get => ClientProperties.SchemaRegistryNoCacheLatest; set => ClientProperties.SchemaRegistryNoCacheLatest = value; }
        [CommandLineOption("srcoe", "use a cached schema when the registry cannot be reached", GroupId = Registry)]
        private bool SchemaRegistryUseCachedOnError { get => ClientProperties.SchemaRegistryUseCachedOnError; set => ClientProperties.SchemaRegistryUseCachedOnError = value; }
        /// <summary>
        /// Attempts and backoff work as a pair. For example, 3 attempts with 500 ms backoff wait
        /// twice, about a second in total, before giving up; -1 keeps each at its default.
        /// </summary>
        [CommandLineOption("srra", "attempts per registry request (-1: default)", GroupId = Registry)]
        private long SchemaRegistryRequestAttempts { get => ClientProperties.SchemaRegistryRequestAttempts; set => ClientProperties.SchemaRegistryRequestAttempts = value; }
        [CommandLineOption("srrb", "wait between registry request attempts (ms, -1: default)", GroupId = Registry)]
        private long SchemaRegistryRequestBackoffMs { get => ClientProperties.SchemaRegistryRequestBackoffMs; set => ClientProperties.SchemaRegistryRequestBackoffMs = value; }
        #endregion

        /// <summary>
        /// Builds what the options imply: the attachment sweep, the cache request settings, the
        /// schema helpers and the per-client lists. Runs before the help checks, so a bad value
        /// only stops the tool when no help or version was asked for.
        /// </summary>
        public void postParsing()
        {
            // All steps share one try, so the first exception skips every step after it. With -h
            // and an unreadable -stf file, for instance, the queue, endpoint and selector lists
            // are never built and stay null.
            try
            {
                // An empty or absent sweep leaves the -msa list exactly as parsed.
                if (!string.IsNullOrEmpty(AttachmentSizeSweep))
                {
                    // Runs after parsing, so the sweep wins over -msa whatever order the two
                    // options were given in.
                    PublishProperties.AttachmentSizeList = PublishProperties.getAttachmentSizeListFromAttachmentSizeSweep(AttachmentSizeSweep);
                }
                // These copies need the final parsed values, so they cannot be made in the option
                // setters. The cache settings share the publishing topic array, not a copy of it.
                CacheProperties.TopicsList = PublishProperties.TopicsList;
                CacheProperties.MsgRate = PublishProperties.MsgRate;
                // Only ever turns serdes on: with a -sru URL, -sds=false has no effect, and
                // without one WantSERDES keeps its parsed value.
                ClientProperties.WantSERDES |= !string.IsNullOrEmpty(SchemaRegistryHost);
                // One helper per schema file, in -srsf order. Parsing has already set -srsc by
                // now, so every file gets the same choice of fixed or fresh objects.
                PublishProperties.SchemaList = SchemaFiles.Select(CreateSchemaHelper).ToArray();
                // Each call joins one list option with its file option. The five results are what
                // the five GetClient… getters index into.
                m_xpeLists = ClientLists(XpeList, XpeFiles);
                m_topicLists = ClientLists(TopicList, TopicFiles);
                m_queueLists = ClientLists(QueueList, QueueFiles);
                m_dteLists = ClientLists(DteList, DteFiles);
                m_selectorLists = ClientLists(SelectorList, SelectorFiles);
            }
            catch (Exception ex)
            {
                // When help or version was asked for, the failure is swallowed so the caller can
                // still print the help, even though the derived settings are incomplete.
                if (Help || MoreHelp || ExamplesHelp || ShowVersion)
                {
                    return;
                }
                // Only the exception's message is shown, followed by a pointer to -h.
                Console.WriteLine(ex.Message);
                Console.WriteLine("type sdkperf_cs -h for the option list");
                // Exit code 1 ends the process here, so postParsing never returns to its caller
                // after a failure without help.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Picks one of four helpers from two yes/no choices: the schema kind, taken from the file
        /// name, and fixed or fresh objects, taken from -srsc.
        /// </summary>
        private ISchemaHelper CreateSchemaHelper(string path)
        {
            // Matching ignores case: "User.AVSC" is Avro, while "user.json", "user.schema" or a
            // name with no extension is treated as JSON Schema.
            bool avro = path.EndsWith(".avsc", StringComparison.OrdinalIgnoreCase);
            bool fixedObject = ClientProperties.SchemaRegistryUseStaticContent;
            ISchemaHelper helper = avro
                ? (fixedObject ? new Utils.Serdes.Avro.StaticAvroHelper() : new Utils.Serdes.Avro.DynamicAvroHelper())
                : (fixedObject ? new Utils.Serdes.JsonSchema.StaticJsonSchemaHelper() : new Utils.Serdes.JsonSchema.DynamicJsonSchemaHelper());
            // CreateObject runs before the helper is returned, so any exception it throws reaches
            // postParsing's catch and stops the tool, unless help was asked for.
            helper.CreateObject(path);
            return helper;
        }

        /// <summary>
        /// ';' separates per-client groups (client N takes group N modulo their number); within a
        /// list group ',' separates entries, while each file group is one file of one entry per
        /// line. Groups from the list come before those from files.
        /// </summary>
        private static List<List<string>> ClientLists(string list, string files)
        {
            // Groups from the list option come first and those from files follow, so the files'
            // groups get the next client positions.
            List<List<string>> groups = new List<List<string>>();
            if (!string.IsNullOrEmpty(list))
            {
                // Splitting on ';' keeps empty groups, while entries are trimmed and empty ones
                // dropped. For example, "a/1, a/2,;b/1" gives [a/1, a/2] and [b/1], and "a/1;"
                // gives [a/1] and an empty group.
                groups.AddRange(list.Split(';').Select(g => g.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()));
            }
            if (!string.IsNullOrEmpty(files))
            {
                // Each file name is trimmed and loaded as one group, so "f1.txt; f2.txt" gives two
                // groups, one per file.
                groups.AddRange(files.Split(';').Select(f => DiskUtils.LoadSubscriptionsFile(f.Trim())));
            }
            // With both options absent the result is an empty list, which ForClient treats like
            // null.
            return groups;
        }

        private static List<string> ForClient(List<List<string>> groups, int index)
        {
            // Clients beyond the number of groups wrap around to the start. With three groups,
            // index 4 gives 4 % 3 = 1, the second group, and index 3 gives the first again.
            return (groups == null || groups.Count == 0) ? null : groups[index % groups.Count];
        }

        /// <summary>XPath subscriptions of the client at this 0-based index, or null.</summary>
        public List<string> GetClientSubscriptionList(int index) { return ForClient(m_xpeLists, index); }

        /// <summary>Topics the client subscribes to, or null.</summary>
        public List<string> GetClientTopicList(int index) { return ForClient(m_topicLists, index); }

        /// <summary>Queues the client consumes from, or null.</summary>
        public List<string> GetClientQueueList(int index) { return ForClient(m_queueLists, index); }

        /// <summary>Durable topic endpoints the client consumes from, or null.</summary>
        public List<string> GetClientDteList(int index) { return ForClient(m_dteLists, index); }

        /// <summary>Selectors of the client's flows, or null.</summary>
        public List<string> GetClientSelectorsList(int index) { return ForClient(m_selectorLists, index); }

        /// <summary>
        /// Pairs each property with its option attribute and keeps only those tagged for the given
        /// group, so properties without the attribute are ignored.
        /// </summary>
        private IEnumerable<(CommandLineOptionAttribute Option, PropertyInfo Property)> Options(string group)
        {
            // GetType() reflects on the runtime type, and the listing follows the order reflection
            // returns the properties in.
            return GetType().GetProperties(Members)
                .Select(p => (Option: p.GetCustomAttribute<CommandLineOptionAttribute>(), Property: p))
                .Where(o => o.Option != null && o.Option.GroupId == group);
        }

        private static string ValueHint(Type type)
        {
            // Nullable enums show their enum names and arrays show their element type; for any
            // other property the property type is used as it is.
            Type element = Nullable.GetUnderlyingType(type) ?? (type.IsArray ? type.GetElementType() : type);
            // A bool gets no hint because a flag takes no value. Strings show "s", enums list
            // their names joined by '|', and every other type, int, long or double, shows "n".
            string hint = element == typeof(bool) ? "" : element == typeof(string) ? "s"
                : element.IsEnum ? string.Join("|", Enum.GetNames(element)) : "n";
            // Example: bool gives "", string gives "=<s>", string[] gives "=<s,...>", int gives
            // "=<n>", and int[] gives "=<n,...>".
            return (hint.Length == 0) ? "" : type.IsArray ? "=<" + hint + ",...>" : "=<" + hint + ">";
        }

        /// <summary>
        /// Lists every option with its meaning, by group.
        /// </summary>
        public void PrintUsage()
        {
            // PrintUsage lists only names and meanings; the formats and defaults are left to -hm.
            Console.WriteLine("Usage: sdkperf_cs [options]     (-hm: formats and defaults, -he: examples)");
            // Sections follow the Groups array, so its order is the order of the printed listing.
            foreach (string group in Groups)
            {
                Console.WriteLine();
                Console.WriteLine(group + ":");
                foreach (var o in Options(group))
                {
                    // Name and hint together, for example "-cip=<s>" or "-msa=<n,...>"; enum hints
                    // can be long because they list every name.
                    string option = "-" + o.Option.Name + ValueHint(o.Property.PropertyType);
                    // A long value list moves the meaning to the next line, keeping the column.
                    Console.WriteLine((option.Length > 24) ? "  {0}\n  {2,-24} {1}" : "  {0,-24} {1}", option, o.Option.Description, "");
                }
            }
        }

        /// <summary>
        /// Lists every option with its meaning, value format and default, after the rules that
        /// values follow.
        /// </summary>
        public void PrintMoreUsage()
        {
            // The rules printed below describe how values are written; the per-client part matches
            // what ClientLists and ForClient do.
            Console.WriteLine("Usage: sdkperf_cs [options]");
            Console.WriteLine();
            Console.WriteLine("Values: -name=value or -name value. A flag is on when given; -name=false turns off a flag");
            Console.WriteLine("that is on by default. Names of values (<A|B>) match in any case; numbers use '.'.");
            Console.WriteLine("Lists (<s,...>) separate entries with ','. Per-client lists (-stl, -xpe, -sql, -dte, -sel)");
            // This example follows ForClient: "a/1,a/2;b/1" makes two groups, and client 3 at
            // index 2 gets 2 % 2 = 0, the first group again.
            Console.WriteLine("also take ';' between per-client groups: -stl=a/1,a/2;b/1 gives client 1 a/1 and a/2, client 2");
            Console.WriteLine("b/1, client 3 a/1 and a/2 again. Their file forms (-stf ...) take ';'-separated files of one");
            Console.WriteLine("entry per line, one file per client group.");
            // A fresh instance runs the constructor and the property initializers only, with no
            // parsing and no postParsing, so the values read from it are the pure defaults.
            CliOptions defaults = new CliOptions();
            foreach (string group in Groups)
            {
                Console.WriteLine();
                Console.WriteLine(group + ":");
                foreach (var o in Options(group))
                {
                    // Reads through each property's getter, so forwarding options show the default
                    // held by their settings object, such as the Notice level set in the
                    // constructor.
                    object value = o.Property.GetValue(defaults);
                    // Arrays are joined with ','. A null value goes through Convert.ToString as an
                    // empty string, and bools print as True or False.
                    string shown = (value is Array array) ? string.Join(",", array.Cast<object>()) : Convert.ToString(value);
                    Console.WriteLine("  -{0}{1}", o.Option.Name, ValueHint(o.Property.PropertyType));
                    // An empty string, a null or an empty array is shown as "none"; for example,
                    // -srsf starts as an empty array and so shows "none".
                    Console.WriteLine("      {0} (default: {1})", o.Option.Description, string.IsNullOrEmpty(shown) ? "none" : shown);
                }
            }
        }

        /// <summary>
        /// Prints example command lines.
        /// </summary>
        public void PrintExampleUsage()
        {
            Console.WriteLine("Examples:");
            Console.WriteLine();
            Console.WriteLine("Two clients receive on a/b until Ctrl-C:");
            // No -ptl is given, so the clients only subscribe and receive.
            Console.WriteLine("  sdkperf_cs -cip=localhost -cc=2 -stl=a/b");
            Console.WriteLine("Publish 10000 messages with 100-byte attachments at 1000 msg/s and receive them, with latency:");
            // Latency (-l) and the order check (-oc) both read the tool data in each message, so
            // both work on the same published stream.
            Console.WriteLine("  sdkperf_cs -cip=localhost -ptl=a/b -stl=a/b -mn=10000 -mr=1000 -msa=100 -l -oc");
            Console.WriteLine("Each of two clients subscribes to its own topics (wildcards allowed):");
            Console.WriteLine("  sdkperf_cs -cip=localhost -cc=2 \"-stl=a/*;b/>\" -ptl=a/1,b/2/3 -mn=100");
            Console.WriteLine("Persistent messages through a queue the tool provisions and removes:");
            // -pe provisions q1 before the run and removes it at the end; -sql consumes from it
            // and -pql publishes to it.
            Console.WriteLine("  sdkperf_cs -cip=localhost -sql=q1 -pe -pql=q1 -mt=Persistent -mn=1000 -mr=500");
            Console.WriteLine("Transactions of 10 messages, every 5th one rolled back:");
            // 100 messages in transactions of 10 make ten transactions; with -txr=5 the 5th and
            // 10th are rolled back.
            Console.WriteLine("  sdkperf_cs -cip=localhost -sql=q1 -pe -pql=q1 -mt=Persistent -mn=100 -txs=10 -txr=5");
            Console.WriteLine("Browse a queue, removing every 2nd message:");
            // Browsing uses client 1's -sql queues; -qbd=2 removes the 2nd, 4th and every later
            // even-numbered browsed message.
            Console.WriteLine("  sdkperf_cs -cip=localhost -sql=q1 -qb -qbd=2");
            Console.WriteLine("100 cache requests at 10/s on topic a/b:");
            // -cnr takes its topic from -ptl and its rate from -mr, through the copies made in
            // postParsing.
            Console.WriteLine("  sdkperf_cs -cip=localhost -cn=cache1 -ptl=a/b -cnr=100 -mr=10");
            Console.WriteLine("Avro objects through a schema registry, registering the schema:");
            // -sru alone turns on serdes through postParsing, so no -sds is given. The .avsc file
            // name selects an Avro helper in CreateSchemaHelper.
            Console.WriteLine("  sdkperf_cs -cip=localhost -sru=http://127.0.0.1:8080/apis/registry/v3 -srsf=user.avsc -srar -ptl=a/b -stl=a/b -mn=10");
            Console.WriteLine("Trace context and baggage on published messages, spans exported over OTLP:");
            // The baggage value itself contains '=' signs after the one that ends the option name,
            // and -tec sends the spans to the collector address it names.
            Console.WriteLine("  sdkperf_cs -cip=localhost -tcp -ttc -tb=k1=v1,k2=v2 -tec=http://127.0.0.1:4317 -ptl=a/b -mn=10");
        }
    }
}

/*
 * Keeps a client's connection, messaging, security, tracing and schema-registry settings in the
 * key-value store reached through GetPropertyValue and SetPropertyValue. Each setting has one
 * typed property that reads and writes under the text of a PROPERTY enum member. The constructor
 * seeds defaults through those setters, so each seeded key holds a value of the type its getter
 * casts to. GenerateClientIdStr, GenerateClientUsername and GenerateClientName turn a numeric
 * client id into strings that share ClientNamePrefix, the DEF_CLIENT_USERNAME fallback and
 * six-digit zero padding. ToString reads settings back through the same getters into a
 * newline-separated summary with padded labels and a masked password.
 */
using System;
using System.Text;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config
{
    /// <summary>
    /// Marked serializable, so every value stored through the setters must itself be serializable
    /// for the whole object to serialize.
    /// </summary>
    [Serializable()]
    public class ClientProperties : BaseProperties
    {
        /// <summary>
        /// GenerateClientUsername and GenerateClientName use this as the name base whenever
        /// ClientNamePrefix is empty, so id 12 gives "perf_client000012" from both. Because it is
        /// static readonly rather than const, code that refers to it looks the string up at run
        /// time instead of having it copied in when that code is compiled.
        /// </summary>
        public static readonly string DEF_CLIENT_USERNAME = "perf_client";

        /// <summary>
        /// Each property is stored under its enum member's name, produced by ToString(). Renaming a
        /// member changes that key string, and any code that looks the value up by name stops
        /// finding it. The numeric values of the members are never used here.
        /// </summary>
        enum PROPERTY {
            /// <summary>
            /// Backs NumClients. The spelling of each member, not its position in the list, ties a
            /// setting to its value, so two properties naming the same member would share one
            /// stored value.
            /// </summary>
            CLIENT_NUM,
            CLIENT_NUM_PUBS_PER_SESSION,
            CLIENT_NAME_PREFIX,
            CLIENT_USERNAME,
            CLIENT_PASSWORD,
            CLIENT_VPN,
            CLIENT_DESCRIPTION,
            CLIENT_HOST,
            CLIENT_PORT,
            CLIENT_RECONNECT_RETRIES,
            CLIENT_RECONNECT_FAIL_ACTION,
            CLIENT_RECONNECT_WAIT_IN_MS,
            CLIENT_KEEP_ALIVE_INT_MS,
            CLIENT_KEEP_ALIVE_LIMIT,
            CLIENT_WANT_NON_BLOCKING_CONNECT,
            CLIENT_WANT_REPLICATION_RECONNECT,
            CLIENT_PUB_WINDOW_SIZE,
            CLIENT_PUB_ACK_TIMER,
            CLIENT_SUB_WINDOW_SIZE,
            CLIENT_SUB_ACK_THRESH,
            CLIENT_SUB_ACK_TIMER,
            CLIENT_MAX_RESENDS,
            CLIENT_ACK_EVENT_MODE,
            CLIENT_TRANSACTION_SIZE,
            CLIENT_TRANSACTION_ROLLBACK_INTERVAL,
            CLIENT_TRANSACTION_IDLE_TIME,
            CLIENT_SESSION_BUFFER_SIZE,
            CLIENT_SOCKET_SEND_BUF_SIZE,
            CLIENT_SOCKET_RCV_BUF_SIZE,
            CLIENT_BLOCKING_WRITE_TIMEOUT_MS,
            CLIENT_WANT_CLIENT_MODE,
            CLIENT_WANT_TCP_NODELAY,
            CLIENT_WANT_CLIENT_ACK,
            CLIENT_PSM_CALC_LAT,
            CLIENT_WANT_VERBOSE,
            CLIENT_WANT_ASYNC,
            CLIENT_SLOW_SUB_DELAY_IN_MS,
            CLIENT_WANT_STOP_ON_ERROR,
            CLIENT_DTO_LOCAL_PRIORITY,
            CLIENT_DTO_NETWORK_PRIORITY,
            CLIENT_COMPRESSION_LEVEL,
            CLIENT_PAYLOAD_COMPRESSION_LEVEL,
            CLIENT_WANT_CHANGE_CLIENT_NAME,
            CLIENT_WANT_DISPATCH_SESSION,
            CLIENT_WANT_NO_LOCAL,
            CLIENT_WANT_DI_STATS,
            CLIENT_WANT_REAPPLY_SUBSCRIPTIONS, 
            CLIENT_WANT_CONTEXT_PER_CLIENT,
            CLIENT_WANT_MSG_DUMP,
            CLIENT_WANT_MESSAGE_OBJ_TYPE_CHECK,
            CLIENT_WANT_USER_PROP_TOOL_DATA,
            CLIENT_CACHE_NAME,
            CLIENT_CACHE_MAX_MSGS_PER_TOPIC,
            CLIENT_CACHE_MAX_AGE,
            CLIENT_CACHE_TIMEOUT_IN_MS,
            CLIENT_CACHE_REQUEST_ON_SUBSCRIBE,
            // ssl
            CLIENT_SSL_PROTOCOL,
            CLIENT_SSL_EXCLUDED_PROTOCOLS,
            CLIENT_SSL_MIN_PROTOCOL_VERSION,
            CLIENT_SSL_MAX_PROTOCOL_VERSION,
            CLIENT_SSL_VALIDATE_CERTIFICATE,
            CLIENT_SSL_VALIDATE_CERTIFICATE_DATE,
            CLIENT_SSL_VALIDATE_CERTIFICATE_HOSTNAME,
            CLIENT_SSL_CIPHER_SUITES,
            CLIENT_SSL_TRUST_STORE_DIR,
            CLIENT_SSL_TRUSTED_COMMON_NAME_LIST,
            CLIENT_SSL_CLIENT_CERTIFICATE_FILE,
            CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE,
            CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD,
            CLIENT_SSL_CONNECTION_DOWNGRADE_TO,
            CLIENT_SSL_LOAD_STORE_OBJECT,
            CLIENT_GSS_KERBEROS_LIB,
            CLIENT_SSL_LIB,
            CLIENT_CRYPTO_LIB,

            // authentication scheme
            CLIENT_AUTHENTICATION_SCHEME,
            /// <summary>
            /// The OAuth access token, issuer id and id token are held under these three keys, and
            /// ToString prints none of them.
            /// </summary>
            CLIENT_OAUTH_ACCESS_TOKEN,
            CLIENT_OAUTH_ISSUER_ID,
            CLIENT_OAUTH_ID_TOKEN,

            /// <summary>
            /// These two keys sit between the authentication and replay groups but back two
            /// unrelated bool settings, WebUseBrowserStack and IgnoreExistsErrors.
            /// </summary>
            CLIENT_WEB_USE_BROWSER_STACK,
            CLIENT_IGNORE_EXISTS_ERRORS,

            // replay
            CLIENT_WANT_REPLAY,
            /// <summary>
            /// Both replay starting points are kept as plain strings, and nothing in this class
            /// parses the date or the message id.
            /// </summary>
            CLIENT_WANT_REPLAY_FROM_DATE,
            CLIENT_WANT_REPLAY_FROM_MSG_ID,

            CLIENT_FLOW_RECONNECT_ATTEMPTS,
            /// <summary>
            /// Backs FlowReconnectIntervalInMsecs. The key says retry interval while the property
            /// says reconnect interval, so a search by either name finds only one side.
            /// </summary>
            CLIENT_FLOW_RETRY_INTERVAL_IN_MSECS,

            /// <summary>
            /// Along with SCHEMA_REGISTRY_SCHEMA_HEADER_IDENTIFIERS, one of the two keys here whose
            /// value is a string array rather than a number, flag or single string.
            /// </summary>
            CLIENT_EXTRA_PROPS_LIST,

            // client want to clone properties
            CLIENT_WANT_CLONE_PROPS,
            /// <summary>
            /// Several members from here on drop the CLIENT_ prefix. The key is the exact member
            /// text, so WantPerMessageDetails is stored as "WANT_PER_MESSAGE_DETAILS", not
            /// "CLIENT_WANT_PER_MESSAGE_DETAILS".
            /// </summary>
            WANT_PER_MESSAGE_DETAILS,
            LAST_MESSAGE_QUEUE_DEPTH,
            CLIENT_SETTLEMENT_PATTERN,
            CLIENT_REQUIRED_SETTLEMENT_PATTERN,
            WANT_TRACE_CONTEXT_PROP,
            TRACE_COPY_RECEIVE_CONTEXT,
            TRACE_EXPORTER_CONNECTION_STRING,
            /// <summary>
            /// The three exporter keys hold ints, while TRACE_EXPORTER_CONNECTION_STRING just above
            /// holds a string.
            /// </summary>
            TRACE_EXPORTER_BATCH_SIZE,
            TRACE_EXPORTER_SCHEDULE_DELAY,
            TRACE_EXPORTER_QUEUE_SIZE,
            WANT_SERDES,

            //SR
            SCHEMA_REGISTRY_URL,
            SCHEMA_REGISTRY_USERNAME,
            SCHEMA_REGISTRY_PASSWORD,
            /// <summary>
            /// Backs SchemaRegistryDisableCertValidation. The key carries a WANT_ that the property
            /// name drops.
            /// </summary>
            SCHEMA_REGISTRY_WANT_DISABLE_CERT_VALIDATION,
            /// <summary>
            /// One of the three keys read as long rather than int. The other two are
            /// SCHEMA_REGISTRY_REQUEST_ATTEMPTS and SCHEMA_REGISTRY_REQUEST_BACKOFF_MS.
            /// </summary>
            SCHEMA_REGISTRY_CACHE_TTL,
            /// <summary>
            /// Backs SchemaRegistryDisableSchemaValidation. The JSON in the key name does not
            /// appear in the property name, and the next key follows the same pattern.
            /// </summary>
            SCHEMA_REGISTRY_JSON_DISABLE_SCHEMA_VALIDATION,
            SCHEMA_REGISTRY_JSON_SCHEMA_VALIDATION_IN_CALLBACK,
            SCHEMA_REGISTRY_USE_STATIC_CONTENT,
            SCHEMA_REGISTRY_TRUST_STORE_DIR,
            SCHEMA_REGISTRY_FIND_LATEST_ARTIFACT,
            SCHEMA_REGISTRY_SCHEMA_HEADER_IDENTIFIERS,
            SCHEMA_REGISTRY_RESOLVER_STRATEGY,
            SCHEMA_REGISTRY_VERSION_OVERRIDE,
            SCHEMA_REGISTRY_ARTIFACT_ID_OVERRIDE,
            SCHEMA_REGISTRY_GROUP_ID_OVERRIDE,
            SCHEMA_REGISTRY_TOPIC_PROFILE,
            SCHEMA_REGISTRY_NO_CACHE_LATEST,
            SCHEMA_REGISTRY_USE_CACHED_ON_ERROR,
            SCHEMA_REGISTRY_REQUEST_ATTEMPTS,
            SCHEMA_REGISTRY_REQUEST_BACKOFF_MS,
            SCHEMA_REGISTRY_AUTO_REGISTER_ARTIFACT,
            SCHEMA_REGISTRY_AUTO_REGISTER_IF_EXISTS_ACTION,
            SCHEMA_REGISTRY_SCHEMA_LOCATION,
            SCHEMA_REGISTRY_AVRO_ENCODING,
        }

        /// <summary>
        /// Every default is assigned through its property setter, so each value is stored under its
        /// key as the same boxed type the getter later unboxes.
        /// </summary>
        public ClientProperties()
        {
            // Starts with one client and one publisher per client. In this class both values are
            // read back only by ToString.
            NumClients                  = 1;
            NumPubsPerClient            = 1;
            // An empty Username is what makes GenerateClientUsername build a per-client name. Any
            // other value is used as-is for every client.
            Username                    = "";
            // Empty means no prefix. GenerateClientIdStr then returns only the padded number, and
            // the name methods fall back to DEF_CLIENT_USERNAME.
            ClientNamePrefix            = "";
            // ToString prints eight asterisks for any non-empty password, so the actual value
            // never reaches the summary.
            Password                    = "";
            // Vpn, Description and Host start as empty strings, so ToString prints just the label
            // for each, such as "Host IP               : " followed by the newline.
            Vpn                         = "";
            Description                 = "";
            Host                        = "";
            // Three retries with a 3000 ms wait between them.
            ReconnectRetries            = 3;
            ReconnectWaitTimeInMsecs    = 3000;
            // The reconnect fail action starts empty. Unlike the retry count and wait time, it is
            // left out of the ToString summary.
            ReconnectFailAction         = "";
            KeepAliveIntervalInMsecs    = -1;    // no keepalive
            // Pairs with the -1 interval above. ToString prints both as -1 rather than hiding
            // unset values.
            KeepAliveIntervalsLimit     = -1;
            ADPublishWindowSize         = -1;   // use default
            ADPublishAckTimerInMsecs    = -1;   // use default
            ADSubscribeWindowSize       = -1;   // use default
            ADSubscribeWindowThreshold  = -1;   // use default
            ADSubscribeAckTimeout       = -1;   // use default
            // MaxResends also starts at 3, but under its own key, so changing ReconnectRetries
            // leaves it at 3.
            MaxResends                  = 3;
            ADAckEventMode              = "";   // use default
            // Both connect behaviours start off. ToString formats a bool through its own ToString,
            // so these summary lines read "False".
            WantNonBlockingConnect      = false;
            WantReplicationReconnect    = false;
            // Zero for the transaction size, rollback interval and idle time, unlike the -1 "use
            // default" values around them.
            ADTransactionSize           = 0;
            ADTransactionRollbackInterval = 0;
            ADTransactionIdleTime       = 0;
            SessionBufferSizeInBytes    = -1;   // use default
            SocketSendBufferSizeInBytes = -1;   // use default
            SocketReceiveBufferSizeInBytes = -1;   // use default
            BlockingWriteTimeoutInMsecs = -1;   // use default
            // TcpNoDelay starts true, so the summary reads "Tcpnodelay            : True" until a
            // caller clears it.
            TcpNoDelay                  = true;
            ClientAck                   = false;
            SmoothPubCalcLat            = false;
            Verbose                     = false;
            SlowSubDelayInMsec          = -1; // not set. use adaptive delay
            StopOnError                 = false;
            DtoLocalPriority            = -1; // not set. use default
			DtoNetworkPriority          = -1; // not set. use default
            CompressionLevel            = -1; // not set.
            PayloadCompressionLevel     = -1; // not set.
            WantChangeClientName        = false;
            // This is one of the few options that defaults to true.
            WantReapplySubscriptions    = true;
            WantContextPerClient        = false;
            WantDispatchSession         = false;
            WantNoLocal                 = false;
            WantDIStats                 = false;
            WantMessageObjTypeCheck     = false;
            WantMsgDump                 = false;
            WantUserPropToolData        = false;
            // The five direct-cache settings start empty, -1 or false, and ToString prints all
            // five under the Cache labels.
            CacheName                   = "";
            CacheMaxMsgsPerTopic        = -1;
            CacheMaxAge                 = -1;
            CacheTimeoutInMsecs         = -1;
            CacheRequestOnSubscribe     = false;
            // The SSL strings start empty and the three certificate-validation flags start false.
            // ToString prints none of the SSL settings.
            SslProtocol                    = "";
            SslExcludedProtocols           = "";
            SslValidateCertificate         = false;
            SslValidateCertificateDate     = false;
            SslValidateCertificateHostname = false;
            SslCipherSuites                = "";
            SslTrustStoreDir               = "";
            SslTrustedCommonNameList       = "";
            SslClientCertificateFile       = "";
            SslClientPrivateKeyFile        = "";
            // Held as a plain string like Password, but ToString never prints it, masked or
            // otherwise.
            SslClientPrivateKeyFilePassword = "";
            SslConnectionDowngradeTo       = "";
            SslLoadStoreObject              = false;

            AuthenticationScheme = "";

            // replay
            WantReplay = false;
            WantReplayFromDate = "";

            // Flow reconnect attempts and interval both start at -1, the same value used above for
            // settings left at their defaults.
            FlowReconnectAttempts = -1;
            FlowReconnectIntervalInMsecs = -1;
            WebUseBrowserStack            = false;
            // This option also defaults to true.
            IgnoreExistsErrors = true;
            // Starts as an empty array rather than null, because ToString reads
            // ExtraPropsList.Length.
            ExtraPropsList = new String[] {};
            WantPropsClone = false;
            WantPerMessageDetails = false;
            // The last-message queue depth starts at 0, not at the -1 that most other numeric
            // settings use.
            LastMessageQueueDepth = 0;
            // Both settlement patterns start empty, and ToString prints both.
            SettlementPattern = "";
            RequiredSettlementPattern = "";
            
            // SDK tracing dependent variables
            WantTraceContextProp = false;
            WantTraceCopyReceiveContext = false;
            TraceExporterConnectionString = "";
            // The defaults here are a batch of 5, a delay of 100 and a queue of 2048.
            TraceExporterBatchSize = 5;
            TraceExporterScheduleDelay = 100;
            TraceExporterQueueSize = 2048;

            // SDK SERDES dependent variables
            WantSERDES = false;
            SchemaRegistryDisableCertValidation = false; // default to false (validate certificates when connecting over https)
            SchemaRegistryDisableSchemaValidation = false;
            SchemaRegistrySchemaValidationInCallback = false;
            SchemaRegistryUseStaticContent = false;
            // Kept under its own key, separate from SslTrustStoreDir, so changing one trust-store
            // directory leaves the other unchanged.
            SchemaRegistryTrustStoreDir = "";
            SchemaRegistryFindLatestArtifact = false;
            // Starts as an empty array so readers get zero identifiers instead of null.
            SchemaRegistrySchemaHeaderIdentifiers = new string[] { };
            SchemaRegistryResolverStrategy = "";
            SchemaRegistryVersionOverride = "";
            SchemaRegistryArtifactIdOverride = "";
            SchemaRegistryGroupIdOverride = "";
            SchemaRegistryTopicProfile = "";
            // This is -1 as a long, because the setter takes a long.
            SchemaRegistryCacheTTL = -1; // disabled
            SchemaRegistryNoCacheLatest = false;
            SchemaRegistryUseCachedOnError = false;
            // These are -1 as longs, matching the long getters.
            SchemaRegistryRequestAttempts = -1; // disabled
            SchemaRegistryRequestBackoffMs = -1; // disabled
            SchemaRegistryAutoRegisterArtifact = false;
            SchemaRegistryAutoRegisterIfExistsAction = "";
            SchemaRegistrySchemaLocation = "";
            SchemaRegistryAvroEncoding = "";
        }

        /// <summary>
        /// The getter unboxes with a direct cast. A value stored under this key as any type other
        /// than int throws InvalidCastException on read.
        /// </summary>
        public int NumClients {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_NUM.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_NUM.ToString(), value); }
        }

        /// <summary>
        /// Stored under CLIENT_NUM_PUBS_PER_SESSION, so the key is named for sessions while the
        /// property counts publishers per client. Searching for one name will not find the other.
        /// </summary>
        public int NumPubsPerClient {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_NUM_PUBS_PER_SESSION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_NUM_PUBS_PER_SESSION.ToString(), value); }
        }

        /// <summary>
        /// Each generator reads this through GetPropertyValue on every call, so a new prefix
        /// applies to the next id generated without rebuilding anything. A null here fails the
        /// generators' == "" checks and appends nothing, so GenerateClientName(3) returns "000003"
        /// rather than "perf_client000003".
        /// </summary>
        public string ClientNamePrefix {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_NAME_PREFIX.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_NAME_PREFIX.ToString(), value); }
        }
        public bool WantChangeClientName {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_CHANGE_CLIENT_NAME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_CHANGE_CLIENT_NAME.ToString(), value); }
        }
        /// <summary>
        /// GenerateClientUsername tests this with == "", so only the exact empty string produces a
        /// generated name. A null value takes the fixed-name branch, where appending null leaves
        /// the builder empty, so the result is "".
        /// </summary>
        public string Username {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_USERNAME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_USERNAME.ToString(), value); }
        }

        /// <summary>
        /// The store keeps this unmasked. Masking happens only when ToString formats it, so a
        /// caller reading this property gets the real value.
        /// </summary>
        public string Password {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_PASSWORD.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_PASSWORD.ToString(), value); }
        }

        /// <summary>
        /// Stored and printed exactly as given, with no trimming or validation in this class.
        /// </summary>
        public string Vpn {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_VPN.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_VPN.ToString(), value); }
        }

        public string Description {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_DESCRIPTION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_DESCRIPTION.ToString(), value); }
        }

        /// <summary>
        /// ToString labels this value "Host IP", but the property stores whatever string it is
        /// given without parsing it.
        /// </summary>
        public string Host {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_HOST.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_HOST.ToString(), value); }
        }
        /// <summary>
        /// ToString prints this next to ReconnectWaitTimeInMsecs. With the defaults, the summary
        /// shows 3 retries and a wait of 3000.
        /// </summary>
        public int ReconnectRetries {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_RECONNECT_RETRIES.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_RECONNECT_RETRIES.ToString(), value); }
        }
        /// <summary>
        /// A string, not a number like its reconnect neighbours, and not printed by ToString.
        /// </summary>
        public string ReconnectFailAction {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_RECONNECT_FAIL_ACTION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_RECONNECT_FAIL_ACTION.ToString(), value); }
        }
        public int ReconnectWaitTimeInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_RECONNECT_WAIT_IN_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_RECONNECT_WAIT_IN_MS.ToString(), value); }
        }
        /// <summary>
        /// The interval and the limit are separate int keys. The constructor sets both to -1, and
        /// ToString prints them as "KA Interval" and "KA Limit".
        /// </summary>
        public int KeepAliveIntervalInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_KEEP_ALIVE_INT_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_KEEP_ALIVE_INT_MS.ToString(), value); }
        }
        public int KeepAliveIntervalsLimit {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_KEEP_ALIVE_LIMIT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_KEEP_ALIVE_LIMIT.ToString(), value); }
        }
        /// <summary>
        /// The AD prefix exists only on these property names. This one is stored under
        /// "CLIENT_PUB_WINDOW_SIZE" and the next under "CLIENT_PUB_ACK_TIMER".
        /// </summary>
        public int ADPublishWindowSize {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_PUB_WINDOW_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_PUB_WINDOW_SIZE.ToString(), value); }
        }
        public int ADPublishAckTimerInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_PUB_ACK_TIMER.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_PUB_ACK_TIMER.ToString(), value); }
        }
        public int ADSubscribeWindowSize {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SUB_WINDOW_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SUB_WINDOW_SIZE.ToString(), value); }
        }
        /// <summary>
        /// Stored under CLIENT_SUB_ACK_THRESH. ToString prints it as "Sub Ack Threshold", after the
        /// timeout line, even though it is declared before it.
        /// </summary>
        public int ADSubscribeWindowThreshold {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SUB_ACK_THRESH.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SUB_ACK_THRESH.ToString(), value); }
        }
        /// <summary>
        /// Stored under CLIENT_SUB_ACK_TIMER, so the key says timer while the property says
        /// timeout.
        /// </summary>
        public int ADSubscribeAckTimeout {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SUB_ACK_TIMER.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SUB_ACK_TIMER.ToString(), value); }
        }
        public int MaxResends {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_MAX_RESENDS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_MAX_RESENDS.ToString(), value); }
        }
        /// <summary>
        /// Unlike the other AD settings this is a string, and its default is "" instead of -1.
        /// </summary>
        public string ADAckEventMode {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_ACK_EVENT_MODE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_ACK_EVENT_MODE.ToString(), value); }
        }
        /// <summary>
        /// The three transaction settings start at 0, and ToString prints none of them.
        /// </summary>
        public int ADTransactionSize {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_TRANSACTION_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_TRANSACTION_SIZE.ToString(), value); }
        }
        public int ADTransactionRollbackInterval {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_TRANSACTION_ROLLBACK_INTERVAL.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_TRANSACTION_ROLLBACK_INTERVAL.ToString(), value); }
        }
        public int ADTransactionIdleTime {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_TRANSACTION_IDLE_TIME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_TRANSACTION_IDLE_TIME.ToString(), value); }
        }
        /// <summary>
        /// Buffer sizes are stored as int, so no size above int.MaxValue can be held. The
        /// constructor sets all three to -1.
        /// </summary>
        public int SessionBufferSizeInBytes {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SESSION_BUFFER_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SESSION_BUFFER_SIZE.ToString(), value); }
        }
        public int SocketSendBufferSizeInBytes {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SOCKET_SEND_BUF_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SOCKET_SEND_BUF_SIZE.ToString(), value); }
        }
        public int SocketReceiveBufferSizeInBytes {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SOCKET_RCV_BUF_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SOCKET_RCV_BUF_SIZE.ToString(), value); }
        }
        public int BlockingWriteTimeoutInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_BLOCKING_WRITE_TIMEOUT_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_BLOCKING_WRITE_TIMEOUT_MS.ToString(), value); }
        }
        public bool TcpNoDelay {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_TCP_NODELAY.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_TCP_NODELAY.ToString(), value); }
        }
        public bool ClientAck {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_CLIENT_ACK.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_CLIENT_ACK.ToString(), value); }
        }
        /// <summary>
        /// Stored under CLIENT_PSM_CALC_LAT. The key and property names share no word, so only
        /// these two accessors link them.
        /// </summary>
        public bool SmoothPubCalcLat {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_PSM_CALC_LAT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_PSM_CALC_LAT.ToString(), value); }
        }
        public bool Verbose {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_VERBOSE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_VERBOSE.ToString(), value); }
        }
        /// <summary>
        /// An int in milliseconds. ToString prints the -1 default as-is.
        /// </summary>
        public int SlowSubDelayInMsec {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_SLOW_SUB_DELAY_IN_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SLOW_SUB_DELAY_IN_MS.ToString(), value); }
        }
        public bool StopOnError {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_STOP_ON_ERROR.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_STOP_ON_ERROR.ToString(), value); }
        }
        /// <summary>
        /// Both priorities are plain ints with -1 as the unset default, and this class checks no
        /// range for them.
        /// </summary>
        public int DtoLocalPriority {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_DTO_LOCAL_PRIORITY.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_DTO_LOCAL_PRIORITY.ToString(), value); }
        }
        public int DtoNetworkPriority {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_DTO_NETWORK_PRIORITY.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_DTO_NETWORK_PRIORITY.ToString(), value); }
        }
        /// <summary>
        /// Connection compression and payload compression are separate keys. Both start at -1 and
        /// print on adjacent summary lines.
        /// </summary>
        public int CompressionLevel {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_COMPRESSION_LEVEL.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_COMPRESSION_LEVEL.ToString(), value); }
        }
        public int PayloadCompressionLevel {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_PAYLOAD_COMPRESSION_LEVEL.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_PAYLOAD_COMPRESSION_LEVEL.ToString(), value); }
        }
        /// <summary>
        /// Starts true, and ToString prints it as "Reapply Subscriptions".
        /// </summary>
        public bool WantReapplySubscriptions {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_REAPPLY_SUBSCRIPTIONS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_REAPPLY_SUBSCRIPTIONS.ToString(), value); }
        }
        public bool WantContextPerClient {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_CONTEXT_PER_CLIENT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_CONTEXT_PER_CLIENT.ToString(), value); }
        }
        /// <summary>
        /// ToString prints this as "Want Dispatch", without the word Session.
        /// </summary>
        public bool WantDispatchSession {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_DISPATCH_SESSION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_DISPATCH_SESSION.ToString(), value); }
        }
        public bool WantNoLocal {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_NO_LOCAL.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_NO_LOCAL.ToString(), value); }
        }
        public bool WantDIStats {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_DI_STATS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_DI_STATS.ToString(), value); }
        }
        /// <summary>
        /// ToString does not print this flag, unlike its neighbours WantMsgDump and
        /// WantUserPropToolData.
        /// </summary>
        public bool WantMessageObjTypeCheck {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_MESSAGE_OBJ_TYPE_CHECK.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_MESSAGE_OBJ_TYPE_CHECK.ToString(), value); }
        }
        public bool WantMsgDump {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_MSG_DUMP.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_MSG_DUMP.ToString(), value); }
        }
        public bool WantUserPropToolData {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_USER_PROP_TOOL_DATA.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_USER_PROP_TOOL_DATA.ToString(), value); }
        }

        // Direct Cache properties
        public string CacheName {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_CACHE_NAME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CACHE_NAME.ToString(), value); }
        }
        /// <summary>
        /// The three cache limits are ints that start at -1. ToString prints them as Cache Max
        /// Msgs, Cache Max Age and Cache Timeout.
        /// </summary>
        public int CacheMaxMsgsPerTopic {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_CACHE_MAX_MSGS_PER_TOPIC.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CACHE_MAX_MSGS_PER_TOPIC.ToString(), value); }
        }
        public int CacheMaxAge {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_CACHE_MAX_AGE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CACHE_MAX_AGE.ToString(), value); }
        }
        public int CacheTimeoutInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_CACHE_TIMEOUT_IN_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CACHE_TIMEOUT_IN_MS.ToString(), value); }
        }
        /// <summary>
        /// Starts false, and ToString prints it as "Cache Request on Sub".
        /// </summary>
        public bool CacheRequestOnSubscribe {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_CACHE_REQUEST_ON_SUBSCRIBE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CACHE_REQUEST_ON_SUBSCRIBE.ToString(), value); }
        }

        // SSL properties
        public string SslProtocol {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_PROTOCOL.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_PROTOCOL.ToString(), value); }
        }
        public string SslExcludedProtocols {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_EXCLUDED_PROTOCOLS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_EXCLUDED_PROTOCOLS.ToString(), value); }
        }
        public string SslMinProtocolVersion {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_MIN_PROTOCOL_VERSION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_MIN_PROTOCOL_VERSION.ToString(), value); }
        }
        public string SslMaxProtocolVersion {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_MAX_PROTOCOL_VERSION.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_MAX_PROTOCOL_VERSION.ToString(), value); }
        }
        /// <summary>
        /// The certificate, date and hostname checks are three independent flags. Setting one does
        /// not change the others, and all three start false.
        /// </summary>
        public bool SslValidateCertificate {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE.ToString(), value); }
        }
        public bool SslValidateCertificateDate {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE_DATE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE_DATE.ToString(), value); }
        }
        public bool SslValidateCertificateHostname {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE_HOSTNAME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_VALIDATE_CERTIFICATE_HOSTNAME.ToString(), value); }
        }
        /// <summary>
        /// The cipher suites are held as one string rather than a list. Any separator format is
        /// left to whoever reads the value.
        /// </summary>
        public string SslCipherSuites {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_CIPHER_SUITES.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_CIPHER_SUITES.ToString(), value); }
        }
        public string SslTrustStoreDir {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_TRUST_STORE_DIR.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_TRUST_STORE_DIR.ToString(), value); }
        }
        /// <summary>
        /// The trusted common names are held as one string, not an array, so any splitting into
        /// separate names is left to whoever reads this value.
        /// </summary>
        public string SslTrustedCommonNameList {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_TRUSTED_COMMON_NAME_LIST.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_TRUSTED_COMMON_NAME_LIST.ToString(), value); }
        }
        /// <summary>
        /// The certificate and the private key are held as file paths, not loaded contents, and
        /// nothing in this class opens the files.
        /// </summary>
        public string SslClientCertificateFile {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_CERTIFICATE_FILE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_CERTIFICATE_FILE.ToString(), value); }
        }
        public string SslClientPrivateKeyFile {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE.ToString(), value); }
        }
        public string SslClientPrivateKeyFilePassword {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD.ToString(), value); }
        }
        public string SslConnectionDowngradeTo {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_CONNECTION_DOWNGRADE_TO.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_CONNECTION_DOWNGRADE_TO.ToString(), value); }
        }
        /// <summary>
        /// Unlike the other SSL settings, which are strings or validation flags, this one is a bool
        /// that starts false.
        /// </summary>
        public bool SslLoadStoreObject {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_SSL_LOAD_STORE_OBJECT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_LOAD_STORE_OBJECT.ToString(), value); }
        }
        public string GssKerberosLib {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_GSS_KERBEROS_LIB.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_GSS_KERBEROS_LIB.ToString(), value); }
        }
        public string SslLib {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SSL_LIB.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SSL_LIB.ToString(), value); }
        }
        public string CryptoLib {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_CRYPTO_LIB.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_CRYPTO_LIB.ToString(), value); }
        }

        // authentication scheme
        public string AuthenticationScheme {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_AUTHENTICATION_SCHEME.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_AUTHENTICATION_SCHEME.ToString(), value); }
        }

        public string OauthAccessToken {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_OAUTH_ACCESS_TOKEN.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_OAUTH_ACCESS_TOKEN.ToString(), value); }
        }

        public string OauthIssuerId {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_OAUTH_ISSUER_ID.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_OAUTH_ISSUER_ID.ToString(), value); }
        }

        public string OauthIdToken {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_OAUTH_ID_TOKEN.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_OAUTH_ID_TOKEN.ToString(), value); }
        }

        /// <summary>
        /// Declared apart from the other connect settings but seeded with them in the constructor.
        /// ToString prints both.
        /// </summary>
        public bool WantNonBlockingConnect {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_NON_BLOCKING_CONNECT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_NON_BLOCKING_CONNECT.ToString(), value); }
        }
        public bool WantReplicationReconnect {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_REPLICATION_RECONNECT.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_REPLICATION_RECONNECT.ToString(), value); }
        }
        /// <summary>
        /// A bool that starts false. ToString prints it as "Web Use Browser Stack".
        /// </summary>
        public bool WebUseBrowserStack {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WEB_USE_BROWSER_STACK.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WEB_USE_BROWSER_STACK.ToString(), value); }
        }
        /// <summary>
        /// Starts true, and ToString prints it as "Ignore Exists Errors".
        /// </summary>
        public bool IgnoreExistsErrors {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_IGNORE_EXISTS_ERRORS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_IGNORE_EXISTS_ERRORS.ToString(), value); }
        }

        /// <summary>
        /// Replay is one flag plus two independent starting points. Setting the date does not clear
        /// the message id, or the reverse.
        /// </summary>
        public bool WantReplay {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY.ToString(), value); }
        }
        public string WantReplayFromDate {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY_FROM_DATE.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY_FROM_DATE.ToString(), value); }
        }
        public string WantReplayFromMsgId {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY_FROM_MSG_ID.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_REPLAY_FROM_MSG_ID.ToString(), value); }
        }

        /// <summary>
        /// Attempts and interval are ints that start at -1, and ToString prints both.
        /// </summary>
        public int FlowReconnectAttempts {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_FLOW_RECONNECT_ATTEMPTS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_FLOW_RECONNECT_ATTEMPTS.ToString(), value); }
        }
        public int FlowReconnectIntervalInMsecs {
            get { return (int)GetPropertyValue(PROPERTY.CLIENT_FLOW_RETRY_INTERVAL_IN_MSECS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_FLOW_RETRY_INTERVAL_IN_MSECS.ToString(), value); }
        }

        /// <summary>
        /// The array is returned as stored, not copied, so changes made by a caller through the
        /// returned array affect this setting.
        /// </summary>
        public string[] ExtraPropsList {
            get { return (string[])GetPropertyValue(PROPERTY.CLIENT_EXTRA_PROPS_LIST.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_EXTRA_PROPS_LIST.ToString(), value); }
        }
        /// <summary>
        /// A bool that starts false and is not printed by ToString.
        /// </summary>
        public bool WantPropsClone {
            get { return (bool)GetPropertyValue(PROPERTY.CLIENT_WANT_CLONE_PROPS.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_WANT_CLONE_PROPS.ToString(), value); }
        }

        public bool WantPerMessageDetails {
            get { return (bool)GetPropertyValue(PROPERTY.WANT_PER_MESSAGE_DETAILS.ToString()); }
            set { SetPropertyValue(PROPERTY.WANT_PER_MESSAGE_DETAILS.ToString(), value); }
        }
        /// <summary>
        /// An int that starts at 0 and is not printed by ToString.
        /// </summary>
        public int LastMessageQueueDepth {
            get { return (int)GetPropertyValue(PROPERTY.LAST_MESSAGE_QUEUE_DEPTH.ToString()); }
            set { SetPropertyValue(PROPERTY.LAST_MESSAGE_QUEUE_DEPTH.ToString(), value); }
        }
        public string SettlementPattern {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_SETTLEMENT_PATTERN.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_SETTLEMENT_PATTERN.ToString(), value); }
        }
        public string RequiredSettlementPattern
        {
            get { return (string)GetPropertyValue(PROPERTY.CLIENT_REQUIRED_SETTLEMENT_PATTERN.ToString()); }
            set { SetPropertyValue(PROPERTY.CLIENT_REQUIRED_SETTLEMENT_PATTERN.ToString(), value); }
        }

        /// <summary>
        /// Trace-context propagation and receive-context copying are separate flags. Both start
        /// false, and ToString prints neither.
        /// </summary>
        public bool WantTraceContextProp
        {
            get { return (bool)GetPropertyValue(PROPERTY.WANT_TRACE_CONTEXT_PROP.ToString()); }
            set { SetPropertyValue(PROPERTY.WANT_TRACE_CONTEXT_PROP.ToString(), value); }
        }
        public bool WantTraceCopyReceiveContext
        {
            get { return (bool)GetPropertyValue(PROPERTY.TRACE_COPY_RECEIVE_CONTEXT.ToString()); }
            set { SetPropertyValue(PROPERTY.TRACE_COPY_RECEIVE_CONTEXT.ToString(), value); }
        }
        /// <summary>
        /// A plain string. ToString does not print it, so its contents stay out of the summary.
        /// </summary>
        public string TraceExporterConnectionString
        {
            get { return (string)GetPropertyValue(PROPERTY.TRACE_EXPORTER_CONNECTION_STRING.ToString()); }
            set { SetPropertyValue(PROPERTY.TRACE_EXPORTER_CONNECTION_STRING.ToString(), value); }
        }
        /// <summary>
        /// Batch size, schedule delay and queue size are ints that start at 5, 100 and 2048, and
        /// each is stored and read back unchanged.
        /// </summary>
        public int TraceExporterBatchSize
        {
            get { return (int)GetPropertyValue(PROPERTY.TRACE_EXPORTER_BATCH_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.TRACE_EXPORTER_BATCH_SIZE.ToString(), value); }
        }
        public int TraceExporterScheduleDelay
        {
            get { return (int)GetPropertyValue(PROPERTY.TRACE_EXPORTER_SCHEDULE_DELAY.ToString()); }
            set { SetPropertyValue(PROPERTY.TRACE_EXPORTER_SCHEDULE_DELAY.ToString(), value); }
        }
        public int TraceExporterQueueSize
        {
            get { return (int)GetPropertyValue(PROPERTY.TRACE_EXPORTER_QUEUE_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.TRACE_EXPORTER_QUEUE_SIZE.ToString(), value); }
        }
        /// <summary>
        /// No code in this class reads this flag, and the schema-registry settings below are stored
        /// whether it is true or false.
        /// </summary>
        public bool WantSERDES
        {
            get { return (bool)GetPropertyValue(PROPERTY.WANT_SERDES.ToString()); }
            set { SetPropertyValue(PROPERTY.WANT_SERDES.ToString(), value); }
        }
        /// <summary>
        /// The URL, username and password are strings under their own keys, and ToString prints
        /// none of the three.
        /// </summary>
        public string SchemaRegistryUrl
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_URL.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_URL.ToString(), value); }
        }
        public string SchemaRegistryUsername
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USERNAME.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USERNAME.ToString(), value); }
        }
        public string SchemaRegistryPassword
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_PASSWORD.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_PASSWORD.ToString(), value); }
        }
        public bool SchemaRegistryDisableCertValidation
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_WANT_DISABLE_CERT_VALIDATION.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_WANT_DISABLE_CERT_VALIDATION.ToString(), value); }
        }
        /// <summary>
        /// The getter unboxes to long, so a value stored under this key must be a boxed long. A
        /// boxed int throws InvalidCastException even though the number would fit.
        /// </summary>
        public long SchemaRegistryCacheTTL
        {
            get { return (long)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_CACHE_TTL.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_CACHE_TTL.ToString(), value); }
        }
        /// <summary>
        /// Stored under SCHEMA_REGISTRY_JSON_DISABLE_SCHEMA_VALIDATION. As with the certificate
        /// flag, true means the check is off.
        /// </summary>
        public bool SchemaRegistryDisableSchemaValidation
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_JSON_DISABLE_SCHEMA_VALIDATION.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_JSON_DISABLE_SCHEMA_VALIDATION.ToString(), value); }
        }
        public bool SchemaRegistrySchemaValidationInCallback
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_JSON_SCHEMA_VALIDATION_IN_CALLBACK.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_JSON_SCHEMA_VALIDATION_IN_CALLBACK.ToString(), value); }
        }
        public bool SchemaRegistryUseStaticContent
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USE_STATIC_CONTENT.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USE_STATIC_CONTENT.ToString(), value); }
        }
        public string SchemaRegistryTrustStoreDir
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_TRUST_STORE_DIR.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_TRUST_STORE_DIR.ToString(), value); }
        }
        public bool SchemaRegistryFindLatestArtifact
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_FIND_LATEST_ARTIFACT.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_FIND_LATEST_ARTIFACT.ToString(), value); }
        }
        /// <summary>
        /// Like ExtraPropsList, the array is returned as stored, so a caller who changes an element
        /// changes this setting.
        /// </summary>
        public string[] SchemaRegistrySchemaHeaderIdentifiers
        {
            get { return (string[])GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_SCHEMA_HEADER_IDENTIFIERS.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_SCHEMA_HEADER_IDENTIFIERS.ToString(), value); }
        }
        /// <summary>
        /// The resolver strategy and the version, artifact id and group id overrides are
        /// independent strings that all start empty, and no code here compares them with one
        /// another.
        /// </summary>
        public string SchemaRegistryResolverStrategy
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_RESOLVER_STRATEGY.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_RESOLVER_STRATEGY.ToString(), value); }
        }
        public string SchemaRegistryVersionOverride
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_VERSION_OVERRIDE.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_VERSION_OVERRIDE.ToString(), value); }
        }
        public string SchemaRegistryArtifactIdOverride
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_ARTIFACT_ID_OVERRIDE.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_ARTIFACT_ID_OVERRIDE.ToString(), value); }
        }
        public string SchemaRegistryGroupIdOverride
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_GROUP_ID_OVERRIDE.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_GROUP_ID_OVERRIDE.ToString(), value); }
        }
        public string SchemaRegistryTopicProfile
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_TOPIC_PROFILE.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_TOPIC_PROFILE.ToString(), value); }
        }
        /// <summary>
        /// No-cache-latest and use-cached-on-error are independent flags that both start false.
        /// </summary>
        public bool SchemaRegistryNoCacheLatest
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_NO_CACHE_LATEST.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_NO_CACHE_LATEST.ToString(), value); }
        }
        public bool SchemaRegistryUseCachedOnError
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USE_CACHED_ON_ERROR.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_USE_CACHED_ON_ERROR.ToString(), value); }
        }
        /// <summary>
        /// This unboxes to long, the same as SchemaRegistryCacheTTL, so only a boxed long can be
        /// read back.
        /// </summary>
        public long SchemaRegistryRequestAttempts
        {
            get { return (long)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_REQUEST_ATTEMPTS.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_REQUEST_ATTEMPTS.ToString(), value); }
        }
        /// <summary>
        /// Read as long like the attempts count, so a stored value must be a boxed long for the
        /// getter's cast to succeed.
        /// </summary>
        public long SchemaRegistryRequestBackoffMs
        {
            get { return (long)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_REQUEST_BACKOFF_MS.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_REQUEST_BACKOFF_MS.ToString(), value); }
        }
        /// <summary>
        /// Auto-registration is a flag. The action to take when the artifact already exists is the
        /// separate string that follows, which starts empty.
        /// </summary>
        public bool SchemaRegistryAutoRegisterArtifact
        {
            get { return (bool)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AUTO_REGISTER_ARTIFACT.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AUTO_REGISTER_ARTIFACT.ToString(), value); }
        }
        public string SchemaRegistryAutoRegisterIfExistsAction
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AUTO_REGISTER_IF_EXISTS_ACTION.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AUTO_REGISTER_IF_EXISTS_ACTION.ToString(), value); }
        }
        public string SchemaRegistrySchemaLocation
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_SCHEMA_LOCATION.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_SCHEMA_LOCATION.ToString(), value); }
        }
        /// <summary>
        /// A string under its own key, like the other schema-registry settings, and not printed by
        /// ToString.
        /// </summary>
        public string SchemaRegistryAvroEncoding
        {
            get { return (string)GetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AVRO_ENCODING.ToString()); }
            set { SetPropertyValue(PROPERTY.SCHEMA_REGISTRY_AVRO_ENCODING.ToString(), value); }
        }

        /// <summary>
        /// Builds the per-client identifier from the optional prefix and the client id padded to at
        /// least six digits. For example, prefix "load" with id 42 gives "load000042", and an empty
        /// prefix with id 7 gives "000007".
        /// </summary>
        public string GenerateClientIdStr(int clientId)
        {
            // Each call builds a new StringBuilder, so concurrent calls never share a buffer.
            StringBuilder clientIdStr = new StringBuilder();
            // The prefix is only checked against the empty string. A null prefix passes this
            // check, and StringBuilder.Append(null) adds nothing, so the result is just the
            // digits.
            if (ClientNamePrefix != "")
            {
                clientIdStr.Append(ClientNamePrefix);
            }
            // "D6" pads but never truncates. An id of 1234567 stays "1234567", and a negative id
            // keeps its sign, so -42 becomes "-000042".
            clientIdStr.AppendFormat("{0:D6}", clientId);
            // The prefix comes first and the padded id second, so prefix "node" with id 0 gives
            // "node000000".
            return clientIdStr.ToString();
        }

        /// <summary>
        /// Returns one username per client unless a fixed Username is set. With no Username and no
        /// prefix, id 3 gives "perf_client000003". With prefix "pub", id 3 gives "pub000003".
        /// </summary>
        public string GenerateClientUsername(int clientId)
        {
            // Built fresh on each call, so the returned string does not follow later changes to
            // Username or ClientNamePrefix.
            StringBuilder usernameStr = new StringBuilder();
            // A non-empty Username is shared by every client, and clientId is ignored on that
            // path.
            if (Username == "")
            {
                // default username
                if (ClientNamePrefix == "")
                {
                    // Reached only when both Username and the prefix are exactly "". For example,
                    // id 250 gives "perf_client000250".
                    usernameStr.Append(DEF_CLIENT_USERNAME);
                }
                else
                {
                    // With prefix "pub", id 250 gives "pub000250", which has the same digits
                    // GenerateClientIdStr appends.
                    usernameStr.Append(ClientNamePrefix);
                }
                // Pads to six digits without truncating, so id 1234567 gives "perf_client1234567".
                usernameStr.AppendFormat("{0:D6}", clientId);
            }
            else
            {
                // user-specified username
                usernameStr.Append(Username);
            }
            return usernameStr.ToString();
        }

        /// <summary>
        /// Always derives the name from the prefix, or DEF_CLIENT_USERNAME when there is none, plus
        /// the padded id. Unlike GenerateClientUsername, it never uses Username, so names stay
        /// distinct per client even when all clients share one username.
        /// </summary>
        public string GenerateClientName(int clientId)
        {
            // Reads ClientNamePrefix twice through GetPropertyValue, once for the test and once to
            // append it.
            StringBuilder clientNameStr = new StringBuilder();
            // default client name
            if (ClientNamePrefix == "")
            {
                // Reached when the prefix is exactly "". Id 7 gives "perf_client000007" even when
                // Username is set.
                clientNameStr.Append(DEF_CLIENT_USERNAME);
            }
            else
            {
                clientNameStr.Append(ClientNamePrefix);
            }
            // This uses the same six-digit padding as the other generators, so the name, id string
            // and default username for a client all end in the same digits.
            clientNameStr.AppendFormat("{0:D6}", clientId);

            // Prefix "sub" with id 15 gives "sub000015", the same value GenerateClientIdStr
            // returns for that prefix and id.
            return clientNameStr.ToString();
        }

        /// <summary>
        /// Produces a multi-line, human-readable summary. Each line ends with "\n" rather than
        /// Environment.NewLine, so the line endings are the same on every platform.
        /// </summary>
        public override string ToString()
        {
            StringBuilder propBuf = new StringBuilder();
            // Every value comes through its typed getter, so a key that holds a value of another
            // type throws InvalidCastException here and no summary is returned.
            propBuf.AppendFormat("Num Client            : {0}\n", NumClients);
            propBuf.AppendFormat("Num Pubs Per Client   : {0}\n", NumPubsPerClient);
            // The username is printed in full. Only the password line below is masked.
            propBuf.AppendFormat("Username              : {0}\n", Username);
            propBuf.AppendFormat("Client Name Prefix    : {0}\n", ClientNamePrefix);
            // The mask has a fixed length, so the summary never reveals how long the password is.
            propBuf.AppendFormat("Password              : {0}\n", string.IsNullOrEmpty(Password) ? "" : "********");
            propBuf.AppendFormat("Vpn                   : {0}\n", Vpn);
            propBuf.AppendFormat("Description           : {0}\n", Description);
            // Host, Vpn and Description are printed verbatim, so an empty value leaves only the
            // label.
            propBuf.AppendFormat("Host IP               : {0}\n", Host);
            propBuf.AppendFormat("Reconnect Retries     : {0}\n", ReconnectRetries);
            propBuf.AppendFormat("Reconnect Wait Time   : {0}\n", ReconnectWaitTimeInMsecs);
            propBuf.AppendFormat("KA Interval           : {0}\n", KeepAliveIntervalInMsecs);
            propBuf.AppendFormat("KA Limit              : {0}\n", KeepAliveIntervalsLimit);
            // Bool values print through bool.ToString, so these lines read "True" or "False".
            propBuf.AppendFormat("Non-Blocking Connect  : {0}\n", WantNonBlockingConnect);
            propBuf.AppendFormat("Replication Reconnect : {0}\n", WantReplicationReconnect);
            // The publish window and ack timer print -1 when they keep their defaults.
            propBuf.AppendFormat("AD Pub Win            : {0}\n", ADPublishWindowSize);
            propBuf.AppendFormat("AD Pub Ack Timer      : {0}\n", ADPublishAckTimerInMsecs);
            // The sub-ack lines print window size, then timeout, then threshold, which is not the
            // order the properties are declared in.
            propBuf.AppendFormat("Sub Ack Window Size   : {0}\n", ADSubscribeWindowSize);
            propBuf.AppendFormat("Sub Ack Timeout       : {0}\n", ADSubscribeAckTimeout);
            propBuf.AppendFormat("Sub Ack Threshold     : {0}\n", ADSubscribeWindowThreshold);
            propBuf.AppendFormat("Max Resends           : {0}\n", MaxResends);
            propBuf.AppendFormat("Ack Event Mode        : {0}\n", ADAckEventMode);
            // Buffer sizes print as raw ints with no unit, and -1 means the default.
            propBuf.AppendFormat("Session Buf Size      : {0}\n", SessionBufferSizeInBytes);
            propBuf.AppendFormat("Socket Send Buf Size  : {0}\n", SocketSendBufferSizeInBytes);
            propBuf.AppendFormat("Socket Recv Buf Size  : {0}\n", SocketReceiveBufferSizeInBytes);
            propBuf.AppendFormat("Blocking Write Timeout: {0}\n", BlockingWriteTimeoutInMsecs);
            propBuf.AppendFormat("Want Client Ack       : {0}\n", ClientAck);
            propBuf.AppendFormat("Settlement Pattern    : {0}\n", SettlementPattern);
            // This label is longer than the padded column, so its colon sits further right than on
            // the lines around it.
            propBuf.AppendFormat("Required Settlement Pattern : {0}\n", RequiredSettlementPattern);
            propBuf.AppendFormat("Tcpnodelay            : {0}\n", TcpNoDelay);
            propBuf.AppendFormat("Client Ack            : {0}\n", ClientAck);
            propBuf.AppendFormat("Smooth pub calc lat   : {0}\n", SmoothPubCalcLat);
            propBuf.AppendFormat("Verbose               : {0}\n", Verbose);
            propBuf.AppendFormat("Slow Sub Delay        : {0}\n", SlowSubDelayInMsec);
            propBuf.AppendFormat("Stop on error         : {0}\n", StopOnError);
            propBuf.AppendFormat("DTO Local Pri         : {0}\n", DtoLocalPriority);
            propBuf.AppendFormat("DTO Network Pri       : {0}\n", DtoNetworkPriority);
            propBuf.AppendFormat("Compression           : {0}\n", CompressionLevel);
            propBuf.AppendFormat("Payload Compression   : {0}\n", PayloadCompressionLevel);
            propBuf.AppendFormat("Change Client Name    : {0}\n", WantChangeClientName);
            propBuf.AppendFormat("Reapply Subscriptions : {0}\n", WantReapplySubscriptions);
            propBuf.AppendFormat("Context Per Client    : {0}\n", WantContextPerClient);
            propBuf.AppendFormat("Want Dispatch         : {0}\n", WantDispatchSession);
            propBuf.AppendFormat("Want No Local         : {0}\n", WantNoLocal);
            propBuf.AppendFormat("Want DI Stats         : {0}\n", WantDIStats);
            propBuf.AppendFormat("User Prop Tool Data   : {0}\n", WantUserPropToolData);
            propBuf.AppendFormat("Want Msg Dump         : {0}\n", WantMsgDump);
            propBuf.AppendFormat("Want Replay           : {0}\n", WantReplay);
            // Both replay points are printed as stored, so an empty date or id shows as a blank
            // after the colon.
            propBuf.AppendFormat("Want Replay From Date : {0}\n", WantReplayFromDate);
            propBuf.AppendFormat("Want Replay From Message Id : {0}\n", WantReplayFromMsgId);
            // These two labels do not fit the padded column, so their colons do not line up with
            // the other lines.
            propBuf.AppendFormat("Flow reconnect Attempts: {0}\n", FlowReconnectAttempts);
            propBuf.AppendFormat("flow retry interval in MSecs: {0}\n", FlowReconnectIntervalInMsecs);
            propBuf.AppendFormat("Cache Name            : {0}\n", CacheName);
            propBuf.AppendFormat("Cache Max Msgs        : {0}\n", CacheMaxMsgsPerTopic);
            propBuf.AppendFormat("Cache Max Age         : {0}\n", CacheMaxAge);
            propBuf.AppendFormat("Cache Timeout         : {0}\n", CacheTimeoutInMsecs);
            propBuf.AppendFormat("Cache Request on Sub  : {0}\n", CacheRequestOnSubscribe);
            propBuf.AppendFormat("Web Use Browser Stack : {0}\n", WebUseBrowserStack);
            propBuf.AppendFormat("Ignore Exists Errors  : {0}\n", IgnoreExistsErrors);
            // Only the count of extra properties is printed, not their contents. A null
            // ExtraPropsList here throws NullReferenceException.
            propBuf.AppendFormat("Extra Props List Size : {0}\n", ExtraPropsList.Length);
            // The summary ends with the "\n" of its last line, so a caller that writes it with
            // WriteLine gets a blank line after it.
            return propBuf.ToString();
        }
    }
}

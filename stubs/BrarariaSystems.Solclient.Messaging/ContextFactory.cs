// Stand-in for the messaging API's entry point: the factory that owns the process-wide in-process
// broker, and creates contexts, destinations and messages.
using System;
using System.IO;
using System.Reflection;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Severity of the API's own log lines, most severe first.
    /// </summary>
    public enum SolLogLevel
    {
        Emergency,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Info,
        Debug
    }

    /// <summary>
    /// Process-wide settings given to <see cref="ContextFactory.Init"/>.
    /// </summary>
    public class ContextFactoryProperties : ICloneable
    {
        /// <summary>
        /// Lines at this level or more severe are logged.
        /// </summary>
        public SolLogLevel SolClientLogLevel { get; set; } = SolLogLevel.Notice;

        /// <summary>
        /// Kerberos library name; stored only, the in-process broker authenticates nobody.
        /// </summary>
        public string GssLibraryName { get; set; }

        /// <summary>
        /// TLS library name; stored only, nothing crosses a network.
        /// </summary>
        public string TlsLibraryName { get; set; }

        /// <summary>
        /// Crypto library name; stored only.
        /// </summary>
        public string CryptoLibraryName { get; set; }

        internal bool LogsToConsoleError { get; private set; }

        /// <summary>
        /// Sends the API's log lines to standard error; without it they are dropped.
        /// </summary>
        public void LogToConsoleError()
        {
            LogsToConsoleError = true;
        }

        /// <summary>
        /// Returns a copy holding the same settings.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Settings of one context; the stand-in has none yet.
    /// </summary>
    public class ContextProperties
    {
    }

    /// <summary>
    /// Version details of the API, as printed by the tool's version report.
    /// </summary>
    public interface IVersion
    {
        /// <summary>
        /// The API assembly's informational version.
        /// </summary>
        string AssemblyInformationalVersion { get; }

        /// <summary>
        /// When the API assembly was built (its file time, UTC).
        /// </summary>
        string AssemblyBuildDate { get; }

        /// <summary>
        /// Version of the native library under the API (the stand-in has none).
        /// </summary>
        string NatvieSolClientVersion { get; }

        /// <summary>
        /// Build date of the native library (the stand-in has none).
        /// </summary>
        string NativeSolClientBuildDate { get; }

        /// <summary>
        /// Variant of the native library.
        /// </summary>
        string NativeSolClientVariant { get; }
    }

    /// <summary>
    /// Entry point of the API. <see cref="Init"/> starts the process-wide in-process broker that every
    /// context and session shares; <see cref="Cleanup"/> disposes every context and clears it.
    /// </summary>
    public sealed class ContextFactory
    {
        private readonly object sync = new object();
        private ContextFactoryProperties properties = new ContextFactoryProperties();
        private Broker broker;

        private ContextFactory()
        {
        }

        /// <summary>
        /// The single factory of the process.
        /// </summary>
        public static ContextFactory Instance { get; } = new ContextFactory();

        /// <summary>
        /// Messages created by <see cref="CreateMessage"/> or handed to the application by a session,
        /// and not yet disposed. Zero once the application has released every message.
        /// </summary>
        public long OutstandingMessageCount
        {
            get { return MessageImpl.Outstanding; }
        }

        /// <summary>
        /// Applies the settings and starts the broker; a second call only replaces the settings.
        /// </summary>
        public void Init(ContextFactoryProperties factoryProperties)
        {
            lock (sync)
            {
                properties = (ContextFactoryProperties)factoryProperties.Clone();
                broker ??= new Broker();
            }
            Log(SolLogLevel.Info, "context factory initialised");
        }

        /// <summary>
        /// Disposes every context (and so every session) and clears the broker; <see cref="Init"/>
        /// starts an empty one again.
        /// </summary>
        public void Cleanup()
        {
            Broker old;
            lock (sync)
            {
                old = broker;
                broker = null;
            }
            old?.Shutdown();
        }

        /// <summary>
        /// Version details of the API.
        /// </summary>
        public IVersion GetVersion()
        {
            return new VersionInfo();
        }

        /// <summary>
        /// Creates a context on the broker. The stand-in raises no context events, so the handler is
        /// never called.
        /// </summary>
        /// <exception cref="OperationErrorException">Init was not called, or Cleanup came after it.</exception>
        public IContext CreateContext(ContextProperties contextProperties, EventHandler<EventArgs> contextEventHandler)
        {
            Broker current;
            lock (sync)
            {
                current = broker;
            }
            if (current == null)
            {
                throw new OperationErrorException(SDKErrorSubCode.InitNotCalled, 0, "ContextFactory.Init was not called");
            }
            return current.CreateContext();
        }

        /// <summary>
        /// A topic; topics with the same name are equal.
        /// </summary>
        public ITopic CreateTopic(string name)
        {
            return new TopicImpl(name);
        }

        /// <summary>
        /// A queue; it is temporary when its name starts with "#P2P/QTMP/".
        /// </summary>
        public IQueue CreateQueue(string name)
        {
            return new QueueImpl(name);
        }

        /// <summary>
        /// A durable topic endpoint by name (provision it with <see cref="ISession.Provision"/>).
        /// </summary>
        public ITopicEndpoint CreateDurableTopicEndpoint(string name)
        {
            return new TopicEndpointImpl(name);
        }

        /// <summary>
        /// A new empty message, counted in <see cref="OutstandingMessageCount"/> until disposed.
        /// </summary>
        public IMessage CreateMessage()
        {
            return new MessageImpl(true);
        }

        /// <summary>
        /// The last error the API raised on the calling thread, or an OK info when none was raised.
        /// Never null.
        /// </summary>
        public SDKErrorInfo GetLastSDKErrorInfo()
        {
            return OperationErrorException.LastOnThread ?? SDKErrorInfo.Ok;
        }

        internal void Log(SolLogLevel level, string text)
        {
            ContextFactoryProperties current = properties;
            if (current.LogsToConsoleError && level <= current.SolClientLogLevel)
            {
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} messaging: {2}", DateTime.Now, level, text);
            }
        }

        private sealed class VersionInfo : IVersion
        {
            private static readonly Assembly Api = typeof(ContextFactory).Assembly;

            public string AssemblyInformationalVersion =>
                Api.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            public string AssemblyBuildDate => File.GetLastWriteTimeUtc(Api.Location).ToString("yyyy-MM-dd HH:mm:ss");

            // The stand-in is managed code only; these say so rather than name a library that is not there.
            public string NatvieSolClientVersion => "none";

            public string NativeSolClientBuildDate => "none";

            public string NativeSolClientVariant => "in-process stand-in";
        }
    }
}
